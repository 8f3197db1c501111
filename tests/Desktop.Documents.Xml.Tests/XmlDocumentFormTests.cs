/*
 * Tests XmlDocumentForm by writing XML to a temporary file, showing the form and pumping messages
 * until a grid appears or a failure is reported. The helpers rely on a fixed control layout: the
 * first tab holds panels, and each panel has its grid first and a title control second.
 * Double-clicks are simulated by calling DataGridView's protected OnCellDoubleClick through
 * reflection.
 */
using System.Reflection;
using Desktop.WinForms;
using Xunit;

namespace Desktop.Documents.Xml.Tests;

public sealed class XmlDocumentFormTests
{
    private const string Catalog = "<catalog version=\"2\"><book><title> Dune </title><tags><tag/></tags></book><note> see </note></catalog>";
    private readonly List<string> _reports = new();

    private XmlDocumentForm Open(string xml)
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        // A null xml writes nothing, so the form opens a path that does not exist.
        if (xml is not null)
            File.WriteAllText(path, xml);
        var form = new XmlDocumentForm(path, (exception, context) => _reports.Add($"{context}: {exception.GetType().Name}"));
        // _reports builds up across Open calls in one test. Counting it here lets the loop detect
        // only a failure reported after this form is shown.
        var reported = _reports.Count;
        form.Show();
        var deadline = DateTime.Now.AddSeconds(5);
        // The message pump runs until a grid exists, a new report arrives or five seconds pass.
        while (_reports.Count == reported && Grids(form).Count == 0 && DateTime.Now < deadline)
            Application.DoEvents();
        // The file is removed after loading, so later assertions see only what the form has
        // already read.
        File.Delete(path);
        return form;
    }

    private static TabPage Tab(Form form, int index) => ((TabControl)form.Controls[0]).TabPages[index];

    private static List<DataGridView> Grids(Form form) => Tab(form, 0).Controls[0].Controls.Cast<Control>().Select(panel => (DataGridView)panel.Controls[0]).ToList();

    private static string[] Titles(Form form) => Grids(form).Select(grid => grid.Parent.Controls[1].Text).ToArray();

    private static string[] Rows(DataGridView grid) => grid.Rows.Cast<DataGridViewRow>().Select(row => string.Join("|", row.Cells.Cast<DataGridViewCell>().Select(cell => cell.Value))).ToArray();

    private static void DoubleClick(Form form, int grid, int row) =>
        typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(Grids(form)[grid], new object[] { new DataGridViewCellEventArgs(0, row) });

    [Fact]
    public void RootGridShowsAttributesChildElementsAndText()
    {
        using var form = Open(Catalog);
        var grid = Grids(form)[0];
        Assert.Equal(new[] { "Attribute|version|2", "Element|book|2 nested element(s)", "Element|note|see" }, Rows(grid));
        Assert.NotEqual(grid.Rows[0].DefaultCellStyle.BackColor, grid.Rows[1].DefaultCellStyle.BackColor);
        using var text = Open("<note lang=\"en\"> hi </note>");
        Assert.Equal(new[] { "Attribute|lang|en", "Text|#text|hi" }, Rows(Grids(text)[0]));
    }

    [Fact]
    public void DoubleClickOnElementOpensItsGridAfterDroppingLaterOnes()
    {
        using var form = Open(Catalog);
        // Row 1 of the root grid is book, and row 1 of book's grid is tags, which gives three
        // grids.
        DoubleClick(form, 0, 1);
        DoubleClick(form, 1, 1);
        Assert.Equal(new[] { "Element: catalog", "Element: book", "Element: tags" }, Titles(form));
        // Opening note from the root drops the book and tags grids. Double-clicking the attribute
        // row, and then note's text row, adds no grid.
        DoubleClick(form, 0, 2);
        DoubleClick(form, 0, 0);
        DoubleClick(form, 1, 0);
        Assert.Equal(new[] { "Element: catalog", "Element: note" }, Titles(form));
    }

    [Fact]
    public void PropertiesTabShowsFileReadOnly()
    {
        using var form = Open(Catalog);
        var grid = (DataGridView)Tab(form, 1).Controls[0];
        Assert.Equal("File properties", Tab(form, 1).Text);
        Assert.True(grid.ReadOnly);
        // The catalog is ASCII, so its length in characters equals its length in bytes. Being
        // under 1000, N0 formatting adds no separator.
        Assert.Contains($"Size|{Catalog.Length} bytes", Rows(grid));
    }

    [Fact]
    public void FailuresAreReportedAndWindowStaysUp()
    {
        using var malformed = Open("<catalog><book></catalog>");
        using var missing = Open(null);
        Assert.Equal(new[] { "Open XML document: XmlException", "Open XML document: FileNotFoundException" }, _reports);
        Assert.True(malformed.Visible && missing.Visible);
    }
}
