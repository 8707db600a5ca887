// Stands in for Mono.Android's Android.Util.IAttributeSet: the attributes of one element of a layout XML file,
// as the inflater hands them to a view's (Context, IAttributeSet) constructor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Android.Util
{
    public interface IAttributeSet
    {
        int AttributeCount { get; }
        string IdAttribute { get; }
        string ClassAttribute { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceURI, string name);
        bool GetAttributeBooleanValue(string namespaceURI, string attribute, bool defaultValue);
        int GetAttributeIntValue(string namespaceURI, string attribute, int defaultValue);
        float GetAttributeFloatValue(string namespaceURI, string attribute, float defaultValue);
        int GetAttributeResourceValue(string namespaceURI, string attribute, int defaultValue);
        int GetAttributeResourceValue(int index, int defaultValue);
    }

    /// <summary>The attributes of a layout element. A null namespace finds the attribute in any namespace.</summary>
    public class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        public const string AndroidNamespace = "http://schemas.android.com/apk/res/android";

        private readonly List<XAttribute> _attributes;

        public XmlAttributeSet(XElement element)
        {
            Element = element;
            _attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
        }

        /// <summary>The layout element these attributes belong to.</summary>
        public XElement Element { get; private set; }

        public int AttributeCount
        {
            get { return _attributes.Count; }
        }

        public string IdAttribute
        {
            get { return GetAttributeValue(AndroidNamespace, "id"); }
        }

        public string ClassAttribute
        {
            get { return (string)Element.Attribute("class"); }
        }

        public string GetAttributeName(int index)
        {
            return _attributes[index].Name.LocalName;
        }

        public string GetAttributeNamespace(int index)
        {
            return _attributes[index].Name.NamespaceName;
        }

        public string GetAttributeValue(int index)
        {
            return _attributes[index].Value;
        }

        public string GetAttributeValue(string namespaceURI, string name)
        {
            XAttribute attribute = Find(namespaceURI, name);
            return attribute == null ? null : attribute.Value;
        }

        public bool GetAttributeBooleanValue(string namespaceURI, string attribute, bool defaultValue)
        {
            bool value;
            return bool.TryParse(GetAttributeValue(namespaceURI, attribute), out value) ? value : defaultValue;
        }

        public int GetAttributeIntValue(string namespaceURI, string attribute, int defaultValue)
        {
            int value;
            return int.TryParse(GetAttributeValue(namespaceURI, attribute), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public float GetAttributeFloatValue(string namespaceURI, string attribute, float defaultValue)
        {
            float value;
            return float.TryParse(GetAttributeValue(namespaceURI, attribute), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public int GetAttributeResourceValue(string namespaceURI, string attribute, int defaultValue)
        {
            int id = Android.Content.Res.Resources.FindReference(GetAttributeValue(namespaceURI, attribute));
            return id == 0 ? defaultValue : id;
        }

        public int GetAttributeResourceValue(int index, int defaultValue)
        {
            int id = Android.Content.Res.Resources.FindReference(GetAttributeValue(index));
            return id == 0 ? defaultValue : id;
        }

        private XAttribute Find(string namespaceURI, string name)
        {
            return _attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceURI == null || a.Name.NamespaceName == namespaceURI))
                ?? (namespaceURI == null ? null : _attributes.FirstOrDefault(a => a.Name.LocalName == name));
        }
    }
}
