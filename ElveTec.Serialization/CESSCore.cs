/*
 * Converts objects to and from XML files by reflection, driven by attributes: the root type needs
 * CESSBaseName, only fields carrying CESSName are written, and field types marked CESSSerializable
 * become nested elements. Serialize walks fields through SerializeClass, which hands leaf values
 * to SerializeField, which in turn passes collections to SerializeArray or SerializeGeneric.
 * Deserialize follows the same path through DeserializeClass, DeserializeField, DeserializeArray
 * and DeserializeGeneric. The NullValue text marks null collection elements, while null fields are
 * left out and keep their constructor values on load. The object passed to Deserialize is carried
 * down every read call so array and list loaders can report progress to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Reflection;

namespace ElveTec.Serialization
{
    public static class CESSCore
    {
        /// <summary>
        /// Written as the element text for a null collection element or nested object, and checked
        /// before any type is parsed on read, so a string field whose text equals this marker also
        /// comes back as null.
        /// </summary>
        private const string NullValue = "__NULL__";

        /// <summary>
        /// Throws CESSException when the runtime type, or a base class, since the attribute is
        /// inherited, lacks CESSBaseName or has an empty name; otherwise the whole document is
        /// built in memory and saved in one step, overwriting any existing file.
        /// </summary>
        public static void Serialize(object Instance, string FileName)
        {
            Type _Type = Instance.GetType();
            CESSBaseName _BaseName = GetBaseName(_Type);

            if (_BaseName != null)
            {
                if (!String.IsNullOrEmpty(_BaseName.PrimaryName))
                {
                    XmlDocument _Doc = new XmlDocument();
                    // The root element takes the primary name; alternate names only matter when
                    // reading.
                    XmlNode _Base = _Doc.CreateElement(_BaseName.PrimaryName);
                    SerializeClass(_Doc, _Base, Instance);
                    _Doc.AppendChild(_Base);
                    _Doc.Save(FileName);
                }
                else
                {
                    throw new CESSException("A name is not given for CESSBase.");
                }
            }
            else
            {
                throw new CESSException("Type is not marked CESSBase.");
            }
        }

        /// <summary>
        /// Writes one child element per CESSName field whose value is non-null, so null fields are
        /// omitted rather than marked. GetFields with NonPublic returns private fields declared on
        /// this type but not private fields declared on its base classes.
        /// </summary>
        private static void SerializeClass(XmlDocument Doc, XmlNode ParentNode, object Instance)
        {
            // Reached with null only for collection elements, because field values are
            // null-checked before this call.
            if (Instance == null)
            {
                ParentNode.InnerText = NullValue;
                return;
            }

            Type _Type = Instance.GetType();
            List<FieldInfo> _Fields = new List<FieldInfo>(_Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
            
            //This is used to make sure the properties are always written the same, and in the same order.
            _Fields.Sort(CompareFieldInfoByName);

            foreach (FieldInfo FI in _Fields)
            {
                foreach (Attribute Attrib in FI.GetCustomAttributes(false))
                {
                    if (Attrib is CESSName)
                    {
                        Type _FieldT = FI.FieldType;
                        // GetValue boxes a Nullable<T> as its underlying value or as null, so a
                        // nullable field is written like its plain type or skipped.
                        object _Value = FI.GetValue(Instance);

                        if (_Value != null)
                        {

                            XmlNode EN = Doc.CreateElement(((CESSName)Attrib).PrimaryName);

                            // The choice between nested class and leaf value uses the declared
                            // field type, not the runtime type, matching the test DeserializeClass
                            // applies on read.
                            if (IsSerializable(_FieldT))
                            {
                                SerializeClass(Doc, EN, _Value);
                            }
                            else
                            {
                                SerializeField(Doc, EN, _Value);
                            }

                            ParentNode.AppendChild(EN);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares CLR field names, not XML element names, so element order in the file follows
        /// the field names.
        /// </summary>
        private static int CompareFieldInfoByName(FieldInfo X, FieldInfo Y)
        {
            return X.Name.CompareTo(Y.Name);
        }

        /// <summary>
        /// Dispatches on the runtime type in a fixed order: primitives, strings and enums become
        /// text through ToString, arrays and generics become child elements, and types with a
        /// TypeConverterAttribute use that converter; anything else throws CESSException. An enum
        /// value Red on a field named Color yields &lt;Color&gt;Red&lt;/Color&gt;, which Enum.Parse
        /// reads back.
        /// </summary>
        private static void SerializeField(XmlDocument Doc, XmlNode ParentNode, object Instance)
        {
            if (Instance == null)
            {
                ParentNode.InnerText = NullValue;
                return;
            }

            Type _Type = Instance.GetType();
            Type _ConverterType = null;

            if (_Type.IsPrimitive)
            {
                ParentNode.InnerText = Instance.ToString();
            }
            else if (_Type.Equals(typeof(string)))
            {
                ParentNode.InnerText = Instance.ToString();
            }
            else if (_Type.IsEnum)
            {
                ParentNode.InnerText = Instance.ToString();
            }
            else if (_Type.IsArray)
            {
                SerializeArray(Doc, ParentNode, Instance);
            }
            else if (_Type.IsGenericType)
            {
                SerializeGeneric(Doc, ParentNode, Instance, _Type);
            }
            else if (_Type.BaseType.IsGenericType)
            {
                SerializeGeneric(Doc, ParentNode, Instance, _Type.BaseType);
            }
            else if (IsConvertable(_Type, out _ConverterType))
            {
                TypeConverter Converter = (TypeConverter)Activator.CreateInstance(_ConverterType);
                ParentNode.InnerText = Converter.ConvertToString(Instance);
            }
            else
            {
                throw new CESSException(String.Format("Do not know how to serialize type: {0}", _Type));
            }
        }

        /// <summary>
        /// Each element becomes a Value element carrying its position in an Index attribute, so the
        /// int array {7, 9} gives &lt;Value Index="0"&gt;7&lt;/Value&gt;&lt;Value
        /// Index="1"&gt;9&lt;/Value&gt;. DeserializeArray uses the index to place each element, and
        /// null elements get the marker text.
        /// </summary>
        private static void SerializeArray(XmlDocument Doc, XmlNode ParentNode, object Instance)
        {
            if (Instance == null)
            {
                ParentNode.InnerText = NullValue;
                return;
            }

            Type _Type = Instance.GetType();
            Type _TypeBase = _Type.GetElementType();
            Array _Array = (Array)Instance;
            // Decided once from the declared element type, so every element takes the same path.
            bool _IsSerializable = IsSerializable(_TypeBase);

            for (int i = 0; i < _Array.Length; i++)
            {
                XmlElement _Value = Doc.CreateElement("Value");
                XmlAttribute _Attrib = Doc.CreateAttribute("Index");
                _Attrib.Value = i.ToString();
                _Value.Attributes.Append(_Attrib);

                if (_IsSerializable)
                {
                    SerializeClass(Doc, _Value, _Array.GetValue(i));
                }
                else
                {
                    SerializeField(Doc, _Value, _Array.GetValue(i));
                }

                ParentNode.AppendChild(_Value);
            }
        }

        private static void SerializeGeneric(XmlDocument Doc, XmlNode ParentNode, object Instance, Type GenericType)
        {
            if (Instance == null)
            {
                ParentNode.InnerText = NullValue;
                return;
            }

            Type _Type = GenericType.GetGenericTypeDefinition();

            // List elements get Value elements without an Index, so their order in the file is the
            // order they are added back on read.
            if (_Type.Equals(typeof(List<>)))
            {
                Type _TypeBase = GenericType.GetGenericArguments()[0];
                System.Collections.IEnumerable _Values = (System.Collections.IEnumerable)Instance;
                bool _IsSerializable = IsSerializable(_TypeBase);

                foreach (object _Instance in _Values)
                {
                    XmlElement _Value = Doc.CreateElement("Value");

                    if (_IsSerializable)
                    {
                        SerializeClass(Doc, _Value, _Instance);
                    }
                    else
                    {
                        SerializeField(Doc, _Value, _Instance);
                    }

                    ParentNode.AppendChild(_Value);
                }
            }
            else if (_Type.Equals(typeof(Dictionary<,>)))
            {
                Type[] _Types = GenericType.GetGenericArguments();
                System.Collections.IEnumerable _Values = (System.Collections.IEnumerable)Instance;

                // Each entry is written as a Key element followed by a Value element, both direct
                // children of ParentNode, so pairs can only be matched by position. Key and Value
                // are read from the KeyValuePair by reflection, and the nested-class test uses
                // each entry's runtime type rather than the declared type.
                foreach (object _Instance in _Values)
                {
                    Type _Instance_Type = _Instance.GetType();
                    object _Instance_Key = _Instance_Type.GetProperty("Key").GetValue(_Instance, null);
                    object _Instance_Value = _Instance_Type.GetProperty("Value").GetValue(_Instance, null);

                    XmlElement _Key = Doc.CreateElement("Key");
                    if (IsSerializable(_Instance_Key))
                    {
                        SerializeClass(Doc, _Key, _Instance_Key);
                    }
                    else
                    {
                        SerializeField(Doc, _Key, _Instance_Key);
                    }
                    ParentNode.AppendChild(_Key);

                    XmlElement _Value = Doc.CreateElement("Value");
                    if (IsSerializable(_Instance_Value))
                    {
                        SerializeClass(Doc, _Value, _Instance_Value);
                    }
                    else
                    {
                        SerializeField(Doc, _Value, _Instance_Value);
                    }
                    ParentNode.AppendChild(_Value);
                }
            }
        }

        /// <summary>
        /// Creates the instance with nonPublic set, so a private or protected parameterless
        /// constructor is enough, then fills it through the instance overload.
        /// </summary>
        public static object Deserialize(Type T, string FileName)
        {
            object Instance = Activator.CreateInstance(T, true);

            Deserialize(Instance, FileName);

            return Instance;
        }

        /// <summary>
        /// Fills an existing object in place: a fresh object of the same type is read from the XML,
        /// and its CESSName fields are then copied into Instance, so the caller's reference stays
        /// valid, which CESSBase.Load depends on.
        /// </summary>
        public static void Deserialize(object Instance, string FileName)
        {
            if (!File.Exists(FileName))
            {
                throw new FileNotFoundException("File not found.", FileName);
            }

            Type _Type = Instance.GetType();
            CESSBaseName _BaseName = GetBaseName(_Type);

            if (_BaseName != null)
            {
                if (!String.IsNullOrEmpty(_BaseName.PrimaryName))
                {
                    XmlDocument _Doc = new XmlDocument();
                    // With no resolver, loading does not fetch external DTDs or entities
                    // referenced by the file.
                    _Doc.XmlResolver = null;
                    _Doc.Load(FileName);

                    // Accepts the primary name or any alternate name as the root element.
                    if (_BaseName.Names.Contains(_Doc.DocumentElement.Name))
                    {
                        // Any PostDeserialize on the type runs here on the temporary object,
                        // before its fields are copied to Instance.
                        object NewObject = DeserializeClass(Instance, _Doc.DocumentElement, _Type);

                        FieldInfo[] Fields = _Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                        // Only fields with a CESSName are copied, and other fields of Instance
                        // keep their current values; the break keeps a field with several CESSName
                        // attributes from being copied more than once.
                        foreach (FieldInfo FI in Fields)
                        {
                            foreach (Attribute Attrib in FI.GetCustomAttributes(false))
                            {
                                if (Attrib is CESSName)
                                {
                                    FI.SetValue(Instance, FI.GetValue(NewObject));
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new CESSException("Root element does not match proper name");
                    }
                }
                else
                {
                    throw new CESSException("A name is not given for CESSBase.");
                }
            }
            else
            {
                throw new CESSException("Type is not marked CESSBase.");
            }
        }

        /// <summary>
        /// Builds a new T through its parameterless constructor, then sets each field whose primary
        /// or alternate name matches a child element. Unknown elements are ignored, element order
        /// does not matter, and fields with no matching element keep their constructor values.
        /// BaseInstance is passed down unchanged so collections can report progress.
        /// </summary>
        private static object DeserializeClass(object BaseInstance, XmlNode ParentNode, Type T)
        {
            // The marker means the object was null when written; InnerText joins all descendant
            // text, so only a node whose whole text equals the marker counts as null.
            if (ParentNode.InnerText == NullValue)
            {
                return null;
            }

            object NewInstance = Activator.CreateInstance(T, true);
            FieldInfo[] Fields = T.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Dictionary<string, FieldInfo> FieldNames = new Dictionary<string, FieldInfo>();

            //Generate list of field names.
            foreach (FieldInfo FI in Fields)
            {
                foreach (Attribute Attrib in FI.GetCustomAttributes(false))
                {
                    if (Attrib is CESSName)
                    {
                        foreach (string s in ((CESSName)Attrib).Names)
                        {
                            // Add throws ArgumentException if two fields on the type share any
                            // primary or alternate name.
                            FieldNames.Add(s, FI);
                        }
                    }
                }
            }

            //Parse out fields and serialize them.
            foreach (XmlNode EN in ParentNode.ChildNodes)
            {
                if (FieldNames.ContainsKey(EN.Name))
                {
                    FieldInfo FI = FieldNames[EN.Name];
                    Type _Type = FI.FieldType;

                    if (IsSerializable(_Type))
                    {
                        FI.SetValue(NewInstance, DeserializeClass(BaseInstance, EN, _Type));
                    }
                    else
                    {
                        FI.SetValue(NewInstance, DeserializeField(BaseInstance, EN, FI, _Type));
                    }
                }
            }

            // Runs after every field present in the XML has been set, so PostDeserialize can
            // derive values from them.
            if (NewInstance is ICESSPostDeserialize)
            {
                ((ICESSPostDeserialize)NewInstance).PostDeserialize();
            }

            return NewInstance;
        }

        /// <summary>
        /// Follows SerializeField's dispatch, but on the declared type. The null check is limited
        /// to reference types because value types cannot hold null, and nullable value types get
        /// their own branch below. Field is null when this is called for a collection element.
        /// </summary>
        private static object DeserializeField(object BaseInstance, XmlNode ParentNode, FieldInfo Field, Type FieldType)
        {
            Type _ConverterType = null;

            if (FieldType.IsClass && ParentNode.InnerText == NullValue)
            {
                return null;
            }
            else if (FieldType.IsPrimitive)
            {
                // Primitives are read through their static Parse(string), so for typeof(int) the
                // text "42" becomes a boxed 42; text that Parse rejects surfaces as a
                // TargetInvocationException from Invoke.
                MethodInfo _Method = FieldType.GetMethod("Parse", new Type[] { typeof(string) });
                return _Method.Invoke(null, new object[] { ParentNode.InnerText });
            }
            else if (FieldType.Equals(typeof(string)))
            {
                return ParentNode.InnerText;
            }
            else if (FieldType.IsArray)
            {
                return DeserializeArray(BaseInstance, ParentNode, Field, FieldType);
            }
            else if (FieldType.IsEnum)
            {
                return Enum.Parse(FieldType, ParentNode.InnerText);
            }
            else if (Nullable.GetUnderlyingType(FieldType) != null)
            {
                // A nullable value is read as its underlying type, or null from the marker.
                return ParentNode.InnerText == NullValue ? null : DeserializeField(BaseInstance, ParentNode, Field, Nullable.GetUnderlyingType(FieldType));
            }
            else if (FieldType.IsGenericType)
            {
                return DeserializeGeneric(BaseInstance, ParentNode, Field, FieldType);
            }
            else if (FieldType.BaseType.IsGenericType)
            {
                // Covers a class deriving from a generic type, such as a subclass of List<T>.
                return DeserializeGeneric(BaseInstance, ParentNode, Field, FieldType.BaseType);
            }
            else if (IsConvertable(FieldType, out _ConverterType))
            {
                TypeConverter Converter = (TypeConverter)Activator.CreateInstance(_ConverterType);
                return Converter.ConvertFromString(ParentNode.InnerText);
            }
            else
            {
                throw new CESSException(String.Format("Do not know how to deserialize type: {0}", FieldType));
            }
        }

        /// <summary>
        /// Needs a CESSArraySize on the field: the array is allocated at that size, and each Value
        /// element is stored at its Index attribute, so indexes may appear in any order and some
        /// may be absent. An index outside 0 to Size-1 makes SetValue throw, and a missing or
        /// non-integer Index throws CESSException.
        /// </summary>
        private static object DeserializeArray(object BaseInstance, XmlNode ParentNode, FieldInfo Field, Type FieldType)
        {
            if (ParentNode.InnerText == NullValue)
            {
                return null;
            }

            Type _TypeBase = FieldType.GetElementType();
            int _Size = 0;
            
            foreach (Attribute _Attrib in Field.GetCustomAttributes(false))
            {
                if (_Attrib is CESSArraySize)
                {
                    _Size = ((CESSArraySize)_Attrib).Size;
                    break;
                }
            }

            // A missing attribute and an explicit size of zero both end up here.
            if (_Size == 0)
            {
                throw new CESSException(String.Format("{0} must be marked with the CESSArraySize attribute.", Field.Name));
            }

            Array _Array = (Array)Activator.CreateInstance(FieldType, _Size);
            int _Index;
            bool _IsSerializable = IsSerializable(_TypeBase);
            bool _IsProgress = IsProgress(Field);
            string _DataCategory = ParentNode.Name;
            int _LoadedCount = 0;

            // For an array element Tiles inside World under the root Game, the category becomes
            // "Game,World,Tiles"; the walk stops at the root element because the document node
            // above it has no parent.
            if (_IsProgress)
            {
                //Generate the dataset name used.
                for (XmlNode _N = ParentNode.ParentNode; _N != null && _N.ParentNode != null; _N = _N.ParentNode)
                {
                    _DataCategory = String.Format("{0},{1}", _N.Name, _DataCategory);
                }
            }

            foreach (XmlNode EN in ParentNode.ChildNodes)
            {
                if (int.TryParse(GetAttribute(EN, "Index"), out _Index))
                {
                    if (_IsSerializable)
                    {
                        _Array.SetValue(DeserializeClass(BaseInstance, EN, _TypeBase), _Index);
                    }
                    else
                    {
                        _Array.SetValue(DeserializeField(BaseInstance, EN, null, _TypeBase), _Index);
                    }

                    if (_IsProgress)
                    {
                        // Progress goes to the top-level object passed to Deserialize, not to the
                        // object holding the array; Max is the number of child nodes under the
                        // array element.
                        if (BaseInstance is ICESSProgress)
                        {
                            _LoadedCount++;
                            ((ICESSProgress)BaseInstance).LoadingProgress(_DataCategory, _LoadedCount, ParentNode.ChildNodes.Count);
                        }
                    }
                }
                else
                {
                    throw new CESSException("Missing array index.");
                }
            }

            // Unless the field has CESSAllowArrayNulls, every slot still null after loading,
            // whether it was marked null or was absent, gets a new instance from the element
            // type's parameterless constructor. Primitive and string element types are skipped,
            // and value-type slots are never null here.
            if (!IsAllowArrayNulls(Field))
            {
                for (int i = 0; i < _Size; i++)
                {
                    if (_Array.GetValue(i) == null && !_TypeBase.IsPrimitive && !_TypeBase.Equals(typeof(string)))
                    {
                        _Array.SetValue(Activator.CreateInstance(_TypeBase, true), i);
                    }
                }
            }

            return _Array;
        }

        /// <summary>
        /// Creates the field's declared type rather than GenericType, so a subclass of
        /// List&lt;T&gt; keeps its own type, and appends each child element in document order
        /// through that type's Add method.
        /// </summary>
        private static object DeserializeGeneric(object BaseInstance, XmlNode ParentNode, FieldInfo Field, Type GenericType)
        {
            if (ParentNode.InnerText == NullValue)
            {
                return null;
            }

            Type _Type = GenericType.GetGenericTypeDefinition();
            object _Instance = Activator.CreateInstance(Field.FieldType, true);

            if (_Type.Equals(typeof(List<>)))
            {
                Type _TypeBase = GenericType.GetGenericArguments()[0];
                MethodInfo _Method = Field.FieldType.GetMethod("Add");
                bool _IsSerializable = IsSerializable(_TypeBase);
                bool _IsProgress = IsProgress(Field);
                string _DataCategory = ParentNode.Name;
                int _LoadedCount = 0;

                if (_IsProgress)
                {
                    //Generate the dataset name used.
                    for (XmlNode _N = ParentNode.ParentNode; _N != null && _N.ParentNode != null; _N = _N.ParentNode)
                    {
                        _DataCategory = String.Format("{0},{1}", _N.Name, _DataCategory);
                    }
                }

                foreach (XmlNode EN in ParentNode.ChildNodes)
                {
                    if (_IsSerializable)
                    {
                        _Method.Invoke(_Instance, new object[] { DeserializeClass(BaseInstance, EN, _TypeBase) });
                    }
                    else
                    {
                        _Method.Invoke(_Instance, new object[] { DeserializeField(BaseInstance, EN, null, _TypeBase) });
                    }

                    if (_IsProgress)
                    {
                        if (BaseInstance is ICESSProgress)
                        {
                            _LoadedCount++;
                            ((ICESSProgress)BaseInstance).LoadingProgress(_DataCategory, _LoadedCount, ParentNode.ChildNodes.Count);
                        }
                    }
                }

            }
            else if (_Type.Equals(typeof(Dictionary<,>)))
            {
                throw new NotImplementedException("Deserialization of Dictionary<,> not implimented");
            }

            return _Instance;
        }

        /// <summary>
        /// Uses the runtime type; a null instance is not, so it is written as the null marker.
        /// </summary>
        private static bool IsSerializable(object Instance)
        {
            return Instance != null && IsSerializable(Instance.GetType());
        }

        /// <summary>
        /// Inherited attributes are included, so a subclass of a CESSSerializable class also counts
        /// as a nested class.
        /// </summary>
        private static bool IsSerializable(Type T)
        {
            foreach (Attribute Attrib in T.GetCustomAttributes(true))
            {
                if (typeof(CESSSerializable).IsInstanceOfType(Attrib))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsProgress(FieldInfo Field)
        {
            foreach (Attribute Attrib in Field.GetCustomAttributes(true))
            {
                if (typeof(CESSLoadProgress).IsInstanceOfType(Attrib))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsAllowArrayNulls(FieldInfo Field)
        {
            foreach (Attribute Attrib in Field.GetCustomAttributes(true))
            {
                if (typeof(CESSAllowArrayNulls).IsInstanceOfType(Attrib))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first TypeConverterAttribute found is used, and its converter type is resolved by
        /// name with Type.GetType; a name that cannot be resolved leaves CoverterType null, and the
        /// caller's Activator.CreateInstance then throws.
        /// </summary>
        private static bool IsConvertable(Type T, out Type CoverterType)
        {
            foreach (Attribute Attrib in T.GetCustomAttributes(true))
            {
                if (typeof(TypeConverterAttribute).IsInstanceOfType(Attrib))
                {
                    TypeConverterAttribute _TCA = (TypeConverterAttribute)Attrib;
                    CoverterType = Type.GetType(_TCA.ConverterTypeName);

                    return true;
                }
            }

            CoverterType = null;
            return false;
        }

        /// <summary>
        /// Returns null when the attribute is absent, which makes int.TryParse fail in
        /// DeserializeArray.
        /// </summary>
        private static string GetAttribute(XmlNode Node, string Name)
        {
            foreach (XmlAttribute _Attrib in Node.Attributes)
            {
                if (_Attrib.Name == Name)
                {
                    return _Attrib.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first CESSBaseName on the type or any base class; null means the type cannot
        /// be used as a root.
        /// </summary>
        private static CESSBaseName GetBaseName(Type T)
        {
            foreach (Attribute Attrib in T.GetCustomAttributes(true))
            {
                if (typeof(CESSBaseName).IsInstanceOfType(Attrib))
                {
                    return (CESSBaseName)Attrib;
                }
            }

            return null;
        }
    }
}
