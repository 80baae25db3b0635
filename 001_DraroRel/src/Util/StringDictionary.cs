/*
 * Keyed text strings are loaded from XML through XmlSerializer and held as WPF dependency
 * properties. The root element StringDictionary has a version attribute and a Strings array of
 * String elements, each with a key attribute and its text as element content. Every lookup scans
 * the list in order and compares keys with case-sensitive ordinal Equals, so with duplicate keys
 * the first element wins. Strings defaults to null, so it must be set, for example by
 * deserializing, before any lookup runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace DraroRel.Util
{
    [XmlRoot( "StringDictionary" )]
    public class StringDictionary : DependencyObject
    {
        [XmlAttribute( "version" )]
        public string Version;

        #region String Dictionary Dependency Property

        /// <summary>
        /// Registered with a null default; the Strings getter casts whatever value is stored back
        /// to the list type.
        /// </summary>
        public static readonly DependencyProperty StringsProperty = DependencyProperty.Register( "Strings", typeof( List<StringDictionaryElement> ), typeof( StringDictionary ), new PropertyMetadata( null ) );

        [XmlArray( "Strings" )]
        public List<StringDictionaryElement> Strings
        {
            get
            {
                return ( List<StringDictionaryElement> )GetValue( StringsProperty);
            }
            set
            {
                SetValue( StringsProperty, value );
            }
        }

        #endregion

        /// <summary>
        /// Linear scan that stops at the first element whose key matches exactly, including case.
        /// </summary>
        public Boolean Contains( string key )
        {
            foreach( StringDictionaryElement element in Strings )
            {
                if( element.Key.Equals( key ) )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the Text of the first matching element, or null when no key matches.
        /// </summary>
        public string GetText( string key )
        {
            foreach( StringDictionaryElement element in Strings )
            {
                if( element.Key.Equals( key ) )
                {
                    return element.Text;
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan as the one-argument overload but falls back to def; GetText("missing",
        /// "fallback") returns "fallback" when no element has key "missing".
        /// </summary>
        public string GetText( string key, string def )
        {
            foreach( StringDictionaryElement element in Strings )
            {
                if( element.Key.Equals( key ) )
                {
                    return element.Text;
                }
            }

            return def;
        }
    }

    /// <summary>
    /// XmlType names each list entry's XML element "String" inside the Strings array.
    /// </summary>
    [XmlType( "String" )]
    public class StringDictionaryElement : DependencyObject
    {
        public static readonly DependencyProperty KeyProperty = DependencyProperty.Register( "Key", typeof( string ), typeof( StringDictionaryElement ) );

        [XmlAttribute( "key" )]
        public string Key
        {
            get { return ( string )GetValue( KeyProperty ); }
            set { SetValue( KeyProperty, value ); }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register( "Text", typeof( string ), typeof( StringDictionaryElement ) );

        /// <summary>
        /// XmlText maps the element's inner text, not an attribute, to Text.
        /// </summary>
        [XmlText]
        public string Text
        {
            get { return ( string )GetValue( TextProperty ); }
            set { SetValue( TextProperty, value ); }
        }
    }
}
