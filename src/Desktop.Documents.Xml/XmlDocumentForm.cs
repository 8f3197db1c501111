/*
 * Shows an XML file as a left-to-right row of grids, one per element level, in a scrolling panel.
 * When the form is first shown, the file is read asynchronously and the root element gets the
 * first grid. Each grid lists attributes, child elements and, for leaf elements, their text.
 * Double-clicking a child row removes every grid right of the clicked one and appends the child's
 * grid, so the panel holds one path down from the root.
 */
using System.Xml.Linq;

namespace Desktop.WinForms;

public sealed class XmlDocumentForm : SharedFileDocumentForm
{
    private readonly FlowLayoutPanel _nestedGrids;

    public XmlDocumentForm(string path, Action<Exception, string> exceptionReporter)
        : base(path, exceptionReporter, "XML")
    {
        _nestedGrids = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, WrapContents = false, FlowDirection = FlowDirection.LeftToRight };
        var tabs = CreateTabs();
        var tab = new TabPage("XML structure");
        tab.Controls.Add(_nestedGrids);
        tabs.TabPages.Add(tab);
        AddPropertiesTab(tabs, "File properties");
        Controls.Add(tabs);
        Shown += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            // FileShare.ReadWrite lets the file open while another process still has it open for
            // writing.
            await using var stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 64 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan);
            var document = await XDocument.LoadAsync(stream, LoadOptions.None, CancellationToken.None);
            if (document.Root is null)
                throw new InvalidDataException("The XML document has no root element.");
            AddElementGrid(document.Root, 0);
        }
        catch (Exception ex)
        {
            HandleFailure(ex, "Open XML document");
        }
    }

    private void AddElementGrid(XElement element, int depth)
    {
        // The panel's height follows the form's height minus 150, with a floor of 350; a 600-pixel
        // form gives 450.
        var panel = new Panel { Width = 390, Height = Math.Max(350, Height - 150), Margin = new Padding(4) };
        var title = new Label { Dock = DockStyle.Top, Height = 28, Text = $"Element: {element.Name}", TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Segoe UI", 9F, FontStyle.Bold) };
        var grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, RowHeadersVisible = false };
        panel.Controls.Add(grid);
        panel.Controls.Add(title);
        grid.Columns.Add("Kind", "Kind");
        grid.Columns.Add("Name", "Name");
        grid.Columns.Add("Value", "Value");

        foreach (var attribute in element.Attributes())
        {
            var index = grid.Rows.Add("Attribute", attribute.Name.LocalName, attribute.Value);
            grid.Rows[index].DefaultCellStyle.BackColor = Color.FromArgb(255, 242, 204);
        }

        foreach (var child in element.Elements())
        {
            var index = grid.Rows.Add("Element", child.Name.LocalName, child.HasElements ? $"{child.Elements().Count()} nested element(s)" : child.Value.Trim());
            // The Tag keeps the element so the double-click handler can open its grid.
            grid.Rows[index].Tag = child;
        }

        // A text row appears only when the first text node is not blank and there are no child
        // elements.
        if (!string.IsNullOrWhiteSpace(element.Nodes().OfType<XText>().FirstOrDefault()?.Value) && !element.HasElements)
            grid.Rows.Add("Text", "#text", element.Value.Trim());

        grid.CellDoubleClick += (_, e) =>
        {
            // Header clicks give row index -1.
            if (e.RowIndex < 0 || grid.Rows[e.RowIndex].Cells[0].Value as string != "Element")
                return;
            var child = grid.Rows[e.RowIndex].Tag as XElement;
            if (child is null)
                return;

            // This grid sits at position depth, so Skip(depth + 1) clears everything to its right.
            // ToArray copies the list so removing controls does not disturb the loop.
            foreach (Control control in _nestedGrids.Controls.Cast<Control>().Skip(depth + 1).ToArray())
            {
                _nestedGrids.Controls.Remove(control);
                control.Dispose();
            }

            AddElementGrid(child, depth + 1);
        };

        _nestedGrids.Controls.Add(panel);
    }
}
