using System.Windows.Forms;
using System.Windows.Forms.Integration;

// поле ввода Windows Forms с маской (время расчета) для панели WPF
public class TextBoxToWPF : MaskedTextBox
{
      /// <summary>
      /// Each box creates its own host and becomes its child, so every box has exactly one host.
      /// </summary>
      public TextBoxToWPF()
      {
            Host = new WindowsFormsHost { Child = this };
      }

      // элемент WPF, в котором стоит поле
      public WindowsFormsHost Host { get; }
}
