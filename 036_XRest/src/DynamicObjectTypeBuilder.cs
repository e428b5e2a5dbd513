using System;
using System.Data;
using System.Reflection;
using System.Reflection.Emit;

namespace Dynamics
{
    /// <summary>
    /// Makes, at run time, a class with one property (of type object) for each column of a table, so that the rows
    /// of an SQL report can be given to a report template as objects whose fields are the columns.
    /// </summary>
    public class DynamicObjectTypeBuilder
    {
        private static readonly ModuleBuilder Module = AppDomain.CurrentDomain
            .DefineDynamicAssembly(new AssemblyName("Dynamics.Rows"), AssemblyBuilderAccess.Run).DefineDynamicModule("Dynamics.Rows");
        private static int _count;
        private readonly Type _type;

        public DynamicObjectTypeBuilder(DataColumnCollection columns)
        {
            lock (Module)
            {
                TypeBuilder builder = Module.DefineType("Row" + (++_count), TypeAttributes.Public | TypeAttributes.Class);
                foreach (DataColumn column in columns)
                {
                    FieldBuilder field = builder.DefineField("_" + column.ColumnName, typeof(object), FieldAttributes.Private);
                    PropertyBuilder property = builder.DefineProperty(column.ColumnName, System.Reflection.PropertyAttributes.None, typeof(object), null);
                    const MethodAttributes accessor = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;

                    MethodBuilder getter = builder.DefineMethod("get_" + column.ColumnName, accessor, typeof(object), Type.EmptyTypes);
                    ILGenerator il = getter.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldfld, field);
                    il.Emit(OpCodes.Ret);

                    MethodBuilder setter = builder.DefineMethod("set_" + column.ColumnName, accessor, null, new[] { typeof(object) });
                    il = setter.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldarg_1);
                    il.Emit(OpCodes.Stfld, field);
                    il.Emit(OpCodes.Ret);

                    property.SetGetMethod(getter);
                    property.SetSetMethod(setter);
                }
                _type = builder.CreateType();
            }
        }

        /// <summary>A new row object, every property null.</summary>
        public object NewInstance()
        {
            return Activator.CreateInstance(_type);
        }
    }
}
