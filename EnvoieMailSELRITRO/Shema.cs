/*
 * Defines the XML shape that Program deserializes. The root holds one envoyeur element, with the
 * SMTP host, port, account name and password. It also holds a list of recepteur elements, each
 * describing one message. Every value is a string, so Program converts the port to a number where
 * it uses it. The names in the attributes must match the input file's tags exactly.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EnvoieMailSELRITRO
{
    public class Shema
    {
        [XmlRoot("root")]
        public class root
        {
            [XmlElement("envoyeur")]
            public Envoyeur envoyeur { get; set; }

            [XmlElement("recepteur")]
            public List<Recepteur> recepteur { get; set; }

        }

        public class Envoyeur
        {
            [XmlElement("smtp")]
            public string smtp { get; set; }

            [XmlElement("port")]
            public string port { get; set; }

            [XmlElement("nomCompte")]
            public string nomCompte { get; set; }

            [XmlElement("pass")]
            public string pass { get; set; }
        }

        public class Recepteur
        {
            [XmlElement("mail")]
            public string mail { get; set; }

            [XmlElement("objet")]
            public string objet { get; set; }

            [XmlElement("contenu")]
            public string contenu { get; set; }

            /// <summary>
            /// Holds HTML markup and is used only for the htmltopdf case, where it is rendered into
            /// the attached PDF.
            /// </summary>
            [XmlElement("facture")]
            public string facture { get; set; }

            [XmlElement("pj")]
            public string pj { get; set; }

            /// <summary>
            /// Expected values are html, htmltopdf or pdf, and for html and pdf the pj field holds
            /// a file path.
            /// </summary>
            [XmlElement("typePj")]
            public string typePj { get; set; }

        }
    }
}
