/*
 * A settings record that XmlSerializer maps to and from the XML element categoriaramal. Every
 * property holds the raw text of the child element with the same name, and nothing here converts
 * or checks those values.
 */
using System;
using System.Xml.Serialization;
namespace Tallelio.Shared
{
    /// <summary>
    /// XmlRoot sets the root element name, so the class name CategoryRamal can differ from the tag
    /// without breaking deserialization.
    /// </summary>
    [Serializable, XmlRoot("categoriaramal")]
    public class CategoryRamal
    {
        /// <summary>
        /// With the default XmlSerializer mapping, each property name must match its XML tag
        /// exactly, including case. Renaming a property silently leaves its value unset.
        /// </summary>
        public string nomedoturno { get; set; }
        public string porteiro1 { get; set; }
        public string porteiro2 { get; set; }
        public string porteiro3 { get; set; }
        public string porteiro4 { get; set; }
        public string porteiro5 { get; set; }
        public string porteiro6 { get; set; }
        public string porteiro7 { get; set; }
        public string porteiro8 { get; set; }
        public string atuacao1 { get; set; }
        public string atuacao2 { get; set; }
        public string atuacao3 { get; set; }
        public string atuacao4 { get; set; }
        public string conferencia { get; set; }
        public string batepapo { get; set; }
        public string fazmonitoracao { get; set; }
        public string recmonitoracao { get; set; }
        public string agendageral { get; set; }
        public string juntordireto { get; set; }
        public string captura { get; set; }
        public string estacionamento { get; set; }
        public string rechamadaexterna { get; set; }
        public string rechamadainterna { get; set; }
        public string buscapessoa { get; set; }
        public string intercala { get; set; }
        public string recintercalacao { get; set; }
        public string correio { get; set; }
        public string fazddi { get; set; }
        public string fazddd { get; set; }
        public string fazregional { get; set; }
        public string fazlocal { get; set; }
        public string fazcelular { get; set; }
        public string fazespecial { get; set; }
        public string cadeado { get; set; }
    }
}
