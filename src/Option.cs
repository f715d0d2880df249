/*
 * Edits the add-in's configuration in a small fixed-size dialog. The constructor fills two
 * drop-down lists and preselects the current language and trace level. OkClick writes both choices
 * back into the same ConfigurationAddIn object the caller passed and saves it through
 * ConfigurationManager. Because that object is changed in place, the caller sees the new values
 * without rereading the file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MetaVideoEditorEvolved.Helper;

namespace ProviderTheTVDB
{
  /// <summary>
  /// The options dialog: the language of TheTVDB's records and the trace level.
  /// </summary>
  public class Option : Form
  {
    // The language codes that TheTVDB's records come in.
    private static readonly object[] languages = { "cs", "da", "de", "el", "en", "es", "fi", "fr", "he", "hr", "hu", "it", "ja", "ko", "nl", "no", "pl", "pt", "ru", "sl", "sv", "tr", "zh" };

    #region Fields

    private ConfigurationAddIn configurationAddIn;
    private ComboBox language = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 10) };
    private ComboBox traceLevel = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(110, 40) };

    #endregion

    #region Ctors

    public Option(ConfigurationAddIn configurationAddIn)
    {
      this.configurationAddIn = configurationAddIn;
      this.language.Items.AddRange(languages);
      // A saved value that is not among the items leaves the box with no selection.
      this.language.SelectedItem = configurationAddIn.Language;
      // The items are the enum's names, so the trace level is stored as a name such as "Error". An
      // unknown name saved here later fails when the add-in starts, as the tests show.
      this.traceLevel.Items.AddRange(Enum.GetNames(typeof(TracerLevel)));
      this.traceLevel.SelectedItem = configurationAddIn.TraceLevel;

      var ok = new Button() { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(30, 80) };
      var cancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(130, 80) };
      // Only OK keeps the choice. Cancel closes the dialog through its DialogResult alone.
      ok.Click += this.OkClick;

      this.Text = "TheTvDb";
      this.ClientSize = new Size(240, 115);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      // Enter clicks OK. AcceptButton is also the handle the tests use to press OK through
      // PerformClick.
      this.AcceptButton = ok;
      this.CancelButton = cancel;
      this.Controls.AddRange(new Control[] { new Label() { Text = "Language", Location = new Point(10, 13) }, this.language, new Label() { Text = "Trace level", Location = new Point(10, 43) }, this.traceLevel, ok, cancel });
    }

    #endregion

    #region Methods

    /// <summary>
    /// Runs on the OK click, while the button's DialogResult closes the dialog.
    /// </summary>
    private void OkClick(object sender, EventArgs e)
    {
      this.configurationAddIn.Language = (string)this.language.SelectedItem;
      this.configurationAddIn.TraceLevel = (string)this.traceLevel.SelectedItem;
      ConfigurationManager.Serialize(this.configurationAddIn);
    }

    #endregion
  }
}
