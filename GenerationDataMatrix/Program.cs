/*
 * Reads an XML file named by the first command-line argument into the DataMatrix, ListeFacture and
 * Facture object tree. For each facture entry, it renders the chaine text as a 75 by 75 Data
 * Matrix barcode with margin 2 and saves it as a JPEG at the path in file. Entries whose format is
 * neither "jpg" nor "jpeg" produce no image.
 */
using ZXing;
using ZXing.Common;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.Serialization;

namespace GenerationDataMatrix
{
    [XmlRootAttribute(ElementName = "root")]
    public class DataMatrix
    {
        [System.Xml.Serialization.XmlElementAttribute("listefacture")]
        public ListeFacture listefacture { get; set; }
    }

    public class ListeFacture
    {
        /// <summary>
        /// Repeated facture elements sitting directly under listefacture, with no wrapper element,
        /// each become one list entry.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("facture")]
        public System.Collections.Generic.List<Facture> facture { get; set; }
    }

    public class Facture
    {
        [System.Xml.Serialization.XmlElementAttribute("idfacture")]
        public string idfacture { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("format")]
        public string format { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("chaine")]
        public string chaine { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("file")]
        public string file { get; set; }
    }

    internal class Program
    {
        private static void Main(string[] args)
        {
            var serializer = new XmlSerializer(typeof(DataMatrix));
            // args[0] must exist; running with no arguments throws before any XML is read.
            var reader = new XmlTextReader(args[0]);
            // With DTDs prohibited, a document containing one fails to parse, and the null
            // resolver stops external resources from being loaded.
            reader.DtdProcessing = DtdProcessing.Prohibit;
            reader.XmlResolver = null;
            var datamatrix = (DataMatrix)serializer.Deserialize(reader);

            var factures = datamatrix.listefacture.facture;
            foreach (var f in factures)
            {
                var barcodeWriter = new BarcodeWriter()
                {
                    Format = BarcodeFormat.DATA_MATRIX,
                    Options = new EncodingOptions
                    {
                        Width = 75,
                        Height = 75,
                        Margin = 2,
                    }
                };


                // Matching is case-sensitive, so "JPG" or "Jpeg" falls to default and is skipped.
                switch (f.format)
                {
                    case "jpg":
                        barcodeWriter.Write(f.chaine).Save(f.file, ImageFormat.Jpeg);
                        break;
                    case "jpeg":
                        barcodeWriter.Write(f.chaine).Save(f.file, ImageFormat.Jpeg);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
