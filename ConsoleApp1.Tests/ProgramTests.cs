/*
 * Writes an XML list of three factures into a fresh temp folder and runs the entry point of the
 * assembly that holds DataMatrix, passing that XML path as its only argument. It then reads the
 * jpg and jpeg outputs back as Data Matrix codes and checks that the png entry left no file.
 */
using System.Drawing;
using System.IO;
using GenerationDataMatrix;
using Xunit;
using ZXing;
using ZXing.Common;

public class ProgramTests
{
    [Fact]
    public void WritesADataMatrixJpegPerJpgOrJpegFacture()
    {
        var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        var xml = Path.Combine(dir, "factures.xml");
        File.WriteAllText(xml, "<root><listefacture>" +
            "<facture><idfacture>1</idfacture><format>jpg</format><chaine>FAC-0001;120.50</chaine><file>" + Path.Combine(dir, "1.jpg") + "</file></facture>" +
            "<facture><idfacture>2</idfacture><format>jpeg</format><chaine>FAC-0002;99.00</chaine><file>" + Path.Combine(dir, "2.jpeg") + "</file></facture>" +
            "<facture><idfacture>3</idfacture><format>png</format><chaine>FAC-0003</chaine><file>" + Path.Combine(dir, "3.png") + "</file></facture>" +
            "</listefacture></root>");

        // Main takes one string[] parameter, so the argument array is wrapped in an object[] for
        // reflection.
        typeof(DataMatrix).Assembly.EntryPoint.Invoke(null, new object[] { new[] { xml } });

        // PureBarcode tells the reader the image holds only the code, with no surrounding content
        // to search.
        var reader = new BarcodeReader { Options = new DecodingOptions { PureBarcode = true, PossibleFormats = new[] { BarcodeFormat.DATA_MATRIX } } };
        foreach (var (file, chaine) in new[] { ("1.jpg", "FAC-0001;120.50"), ("2.jpeg", "FAC-0002;99.00") })
        {
            using (var image = new Bitmap(Path.Combine(dir, file)))
            {
                Assert.Equal(new Size(75, 75), image.Size);
                // The ?. operator turns a failed decode into null, so the assertion fails instead
                // of throwing.
                Assert.Equal(chaine, reader.Decode(image)?.Text);
            }
        }
        // An entry whose format is neither jpg nor jpeg must produce no image.
        Assert.False(File.Exists(Path.Combine(dir, "3.png")));
    }
}
