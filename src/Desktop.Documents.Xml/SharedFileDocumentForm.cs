/*
 * Base window for showing one file. It stores the path, titles itself with the file name and a
 * kind label, and passes exceptions to a reporter supplied by the caller. Subclasses build their
 * layout with CreateTabs and can add a read-only tab that describes the file on disk.
 */
namespace Desktop.WinForms;

public abstract class SharedFileDocumentForm : Form
{
    private readonly Action<Exception, string> _exceptionReporter;

    protected SharedFileDocumentForm(string path, Action<Exception, string> exceptionReporter, string kind)
    {
        FilePath = path;
        _exceptionReporter = exceptionReporter;
        Text = $"{Path.GetFileName(path)} - {kind}";
        Size = new Size(1000, 650);
    }

    protected string FilePath { get; }

    protected TabControl CreateTabs() => new() { Dock = DockStyle.Fill };

    protected void AddPropertiesTab(TabControl tabs, string title)
    {
        var file = new FileInfo(FilePath);
        var grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, RowHeadersVisible = false };
        grid.Columns.Add("Property", "Property");
        grid.Columns.Add("Value", "Value");
        grid.Rows.Add("Name", file.Name);
        grid.Rows.Add("Folder", file.DirectoryName);
        // Size and timestamp rows are added only if the file exists when the tab is built. A
        // missing file still gets its name and folder rows.
        if (file.Exists)
        {
            grid.Rows.Add("Size", $"{file.Length:N0} bytes");
            grid.Rows.Add("Created", file.CreationTime);
            grid.Rows.Add("Modified", file.LastWriteTime);
        }

        var tab = new TabPage(title);
        tab.Controls.Add(grid);
        tabs.TabPages.Add(tab);
    }

    protected void HandleFailure(Exception exception, string context) => _exceptionReporter(exception, context);
}
