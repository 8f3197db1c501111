/*
 * Opens the first command-line path in an XML document window and shows any reported failure in an
 * error message box; without arguments nothing runs.
 */
namespace Desktop.WinForms;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        if (args.Length > 0)
            Application.Run(new XmlDocumentForm(args[0], (exception, context) => MessageBox.Show(exception.Message, context, MessageBoxButtons.OK, MessageBoxIcon.Error)));
    }
}
