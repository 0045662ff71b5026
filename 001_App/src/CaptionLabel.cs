using System.Windows.Forms;

namespace App
{
    /// <summary>A label whose text is read and set as its caption.</summary>
    public class CaptionLabel : Label
    {
        public string Caption
        {
            get { return Text; }
            set { Text = value; }
        }
    }
}
