/*
 * Supplies extendable objects with a type descriptor that adds their custom values as properties.
 * For a given instance its own values are used; for a type-only query a template instance is built
 * and seeded with default values for the registered extra fields and item attributes, so the extra
 * columns show up even with no data. Registration comes from global dictionaries keyed by type
 * name and full table name; when they are empty, the type is abstract or building fails, the plain
 * descriptor is returned.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
	public class ExtendableObjectTypeDescriptionProvider : TypeDescriptionProvider
	{
		/// <summary>
		/// Captured once from the provider in effect for ExtendableObject when this class is
		/// initialized, and used as the parent for all lookups.
		/// </summary>
		static TypeDescriptionProvider defaultTypeProvider = TypeDescriptor.GetProvider(typeof(ExtendableObject));

		public ExtendableObjectTypeDescriptionProvider()
			: base(defaultTypeProvider)
		{

		}

		public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
		{
			ICustomTypeDescriptor parent = base.GetTypeDescriptor(objectType, instance);

			if (instance == null)
			{
				instance = generateObjectInstance(objectType);
			}

			return instance == null ? parent : new ExtendableObjectCustomTypeDescriptor(parent, instance);
		}

		public static void FillCustomField(ExtendableObject instance, EntityExtraField f)
		{
			if (f.FieldType == typeof(String))
			{
				// Keys are "Table.Field"; Bitmap and LongText fields are also seeded with an empty
				// string.
				instance[f.TableName + "." + f.Name] = string.Empty;
			}
			else if (f.FieldType == typeof(Boolean))
			{
				instance[f.TableName + "." + f.Name] = false;
			}
			else if (f.FieldType == typeof(Bitmap))
			{
				instance[f.TableName + "." + f.Name] = string.Empty;
			}
			else if (f.FieldType == typeof(Decimal))
			{
				instance[f.TableName + "." + f.Name] = new decimal(0);
			}
			else if (f.FieldType == typeof(LongText))
			{
				instance[f.TableName + "." + f.Name] = string.Empty;
			}
			else
			{
				// Other types get their default through a parameterless constructor, e.g. Int32
				// gives 0.
				instance[f.TableName + "." + f.Name] = Activator.CreateInstance(f.FieldType);
			}
		}

		private object generateObjectInstance(Type extendedType)
		{
			if (extendedType == null || extendedType.IsAbstract)
				return null;

			if (GlobalVars.GlobalDictionaryExtraTablesByType.Count == 0 && GlobalVars.GlobalDicItemAttribute.Count == 0)
				return null;

			try
			{
				ExtendableObject instance = (ExtendableObject)Activator.CreateInstance(extendedType);

				//Handle objects with equivalent type attribute
				Type t = extendedType;
				// The equivalent type is consulted only when the type's own name has no registered
				// tables.
				if (!GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(t.Name))
				{
					object[] objs = t.GetCustomAttributes(typeof(ExtendableObjectEquivalentAttribute), true);
					if (objs != null && objs.Length > 0)
					{
						ExtendableObjectEquivalentAttribute att = (ExtendableObjectEquivalentAttribute)objs[0];
						t = att.EquivalentType;
					}
				}

				if (GlobalVars.GlobalDictionaryExtraTablesByType.ContainsKey(t.Name))
				{
					Dictionary<string, ExtraFieldsTable> extraTables = GlobalVars.GlobalDictionaryExtraTablesByType[t.Name];

					foreach (ExtraFieldsTable tb in extraTables.Values)
					{
						// Only single-registry tables with registered fields are seeded; keys here
						// use the table's Name, not its full name.
						if (!tb.AllowMultipleRegistries && GlobalVars.GlobalDictionaryExtraFieldsByTable.ContainsKey(tb.GetFullTableName()))
						{
							Dictionary<string, EntityExtraField> dictFields = GlobalVars.GlobalDictionaryExtraFieldsByTable[tb.GetFullTableName()];

							foreach (EntityExtraField f in dictFields.Values)
							{
								if (f.FieldType == typeof(String))
								{
									instance[tb.Name + "." + f.Name] = string.Empty;
								}
								else if (f.FieldType == typeof(Boolean))
								{
									instance[tb.Name + "." + f.Name] = false;
								}
								else if (f.FieldType == typeof(Bitmap))
								{
									instance[tb.Name + "." + f.Name] = string.Empty;
								}
								else if (f.FieldType == typeof(Decimal))
								{
									instance[tb.Name + "." + f.Name] = new decimal(0);
								}
								else if (f.FieldType == typeof(LongText))
								{
									instance[tb.Name + "." + f.Name] = string.Empty;
								}
								else
								{
									instance[tb.Name + "." + f.Name] = Activator.CreateInstance(f.FieldType);
								}
							}
						}
					}
				}

				//Add Attributes
				if (instance is ItemAttributesHolder)
				{
					if (GlobalVars.GlobalDicItemAttribute.Count > 0)
					{
						foreach (ItemAttribute att in GlobalVars.GlobalDicItemAttribute.Values)
						{
							instance[ExtendableObject.ATTRIBUTE_PREFIX + att.Id] = string.Empty;
						}
					}
				}
				if (instance is ItemTransactionDocument)
				{
					Extensions.AppendExtraTableReferences((ItemTransactionDocument)instance);
				}
				else if (instance is SalesDocumentDetail)
				{
					Extensions.AppendExtraTableReferences((SalesDocumentDetail)instance);
				}

				return instance;
			}
			catch (Exception ex) 
			{
				Log.Write(ex);
				return null;
			}

		}
	}
}
