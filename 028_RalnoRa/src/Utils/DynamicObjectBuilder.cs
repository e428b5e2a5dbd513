/*
 * Generates at runtime a public class named objectName inside a new run-only dynamic assembly. The
 * class gets one private field and one read-write property for each name and type pair. All
 * emission happens in the constructor, so each builder yields one finished type; GetNewInstance
 * creates objects of it, and Properties lists its properties.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;

namespace RalnoRa.Utils
{    
    public class DynamicObjectBuilder : DynamicObject
    {
        private TypeBuilder typeBuilder;
        private Type _generetedType;
        private PropertyInfo[] _properties;

        public DynamicObjectBuilder(List<KeyValuePair<string, Type>> properties, string objectName)
        {            
            var assemblyName = new AssemblyName();
            assemblyName.Name = objectName + "Assembly";

            // Each builder defines a new assembly and module, both named after objectName.
            AssemblyBuilder assemblyBuilder = Thread.GetDomain().DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule(objectName + "Module");
            
            //Criação do tipo
            this.typeBuilder = moduleBuilder.DefineType(objectName, TypeAttributes.Public);

            foreach (var propertyName in properties)
            {
                #region Define backing-field

                // The backing field is the property name with a leading underscore; for example,
                // "Age" gets "_Age".
                FieldBuilder fieldBuilder = typeBuilder.DefineField("_" + propertyName.Key, propertyName.Value, FieldAttributes.Private);

                #endregion Define backing-field

                #region Define property

                PropertyBuilder propertyBuilder = typeBuilder.DefineProperty(propertyName.Key, PropertyAttributes.HasDefault, propertyName.Value, null);

                #endregion Define property

                #region Define property getter

                // FamANDAssem (2) OR Family (4) gives 6, the value of MethodAttributes.Public, so
                // both accessors are public.
                MethodAttributes getSetAttr = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig;
                MethodBuilder getMethodBuilder = typeBuilder.DefineMethod("get_value", getSetAttr, propertyName.Value, Type.EmptyTypes);
                ILGenerator getterIl = getMethodBuilder.GetILGenerator();
                // Getter IL loads this, reads the backing field and returns it.
                getterIl.Emit(OpCodes.Ldarg_0);
                getterIl.Emit(OpCodes.Ldfld, fieldBuilder);
                getterIl.Emit(OpCodes.Ret);

                #endregion Define property getter

                #region Define property setter

                MethodBuilder setMethodBuilder = typeBuilder.DefineMethod("set_value", getSetAttr, null, new Type[] { propertyName.Value });
                ILGenerator setterIl = setMethodBuilder.GetILGenerator();
                // Setter IL loads this and the incoming value, then stores the value into the
                // backing field.
                setterIl.Emit(OpCodes.Ldarg_0);
                setterIl.Emit(OpCodes.Ldarg_1);
                setterIl.Emit(OpCodes.Stfld, fieldBuilder);
                setterIl.Emit(OpCodes.Ret);

                #endregion Define property setter

                // Binding the methods here is what makes them the property's accessors, whatever
                // their names.
                propertyBuilder.SetGetMethod(getMethodBuilder);
                propertyBuilder.SetSetMethod(setMethodBuilder);
            }

            // CreateType finishes the type. With no constructor defined, the type gets a public
            // parameterless one, which GetNewInstance relies on.
            this._generetedType = typeBuilder.CreateType();            
        }

        public Type GeneratedType
        {
            get { return _generetedType; }
            // Replacing the type changes what GetNewInstance creates, while Properties still reads
            // the type built in the constructor.
            set { _generetedType = value; }
        }

        public System.Reflection.PropertyInfo[] Properties
        {
            get {
                // Read from the builder once, then cached.
                if (_properties == null)
                {
                    _properties = typeBuilder.GetProperties();
                }

                return _properties; 
            }      
        }


        public object GetNewInstance()
        {
            // New instances hold each property's default value, such as null for a string or 0 for
            // an int.
            return Activator.CreateInstance(_generetedType);
        }
    }
}
