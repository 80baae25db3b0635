/*
 * Holds key and text pairs read by XmlSerializer from a StringDictionary root with a version
 * attribute, and looks text up by key. The list and each pair's key and text are stored as WPF
 * dependency properties. Every lookup scans Strings in order with an exact, case-sensitive
 * comparison and returns the first match, so with duplicate keys the earliest entry wins.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows;

namespace BrariVo.Util
{
    [XmlRootAttribute("StringDictionary")]
    public class StringDictionary : DependencyObject
    {
        #region Properties

        /// <summary>
        /// The default is null, so Strings must be assigned, by deserialization or code, before any
        /// lookup; otherwise the foreach throws.
        /// </summary>
        public static readonly DependencyProperty StringsProperty =
            DependencyProperty.Register("Strings", typeof(List<StringDictionaryElement>),
            typeof(StringDictionary), new PropertyMetadata(null));

        [XmlAttributeAttribute("version")]
        public string Version;

        [XmlArrayAttribute("Strings")]
        public List<StringDictionaryElement> Strings
        {
            get { return (List<StringDictionaryElement>)GetValue(StringsProperty); }
            set { SetValue(StringsProperty, value); }
        }
        #endregion

        #region Methods
        public bool Contains(string key)
        {
            foreach (StringDictionaryElement stringDictionaryElement in Strings)
            {
                // Equals is called on the stored key, so an element without a key attribute has a
                // null Key and throws here.
                if (stringDictionaryElement.Key.Equals(key))
                    return true;
            }
            return false;
        }

        public string GetText(string key)
        {
            foreach (StringDictionaryElement stringDictionaryElement in Strings)
            {
                if (stringDictionaryElement.Key.Equals(key))
                    return stringDictionaryElement.Text;
            }

            // A null result means either that no key matched or that the matched entry's Text is
            // null.
            return null;
        }

        public string GetText(string key, string def)
        {
            foreach (StringDictionaryElement stringDictionaryElement in Strings)
            {
                if (stringDictionaryElement.Key.Equals(key))
                    return stringDictionaryElement.Text;
            }

            // Example: GetText("missing", "n/a") returns "n/a"; a matching key still wins even
            // when its Text is null.
            return def;
        }
        #endregion
    }

    [XmlTypeAttribute("String")]
    public class StringDictionaryElement : DependencyObject
    {
        #region Properties
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register("Key", typeof(string),
            typeof(StringDictionaryElement), new PropertyMetadata(null));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string),
            typeof(StringDictionaryElement), new PropertyMetadata(null));

        [XmlAttribute("key")]
        public string Key
        {
            get { return (string)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }

        /// <summary>
        /// The element's inner text becomes Text, so &lt;String key="ok"&gt;OK&lt;/String&gt;
        /// yields Key ok and Text OK.
        /// </summary>
        [XmlText]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        #endregion
    }
}
