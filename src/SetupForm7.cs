namespace _1258_Manager
{
    /// <summary>
    /// Setup dialog for layouts 7 to 9 of the 1258; the fields are those of layout 3 and the
    /// title shows the layout version.
    /// </summary>
    public class SetupForm7 : SetupForm3
    {
        public SetupForm7(ref SetupInfo setupInfo, Form1 mainForm, ushort version) : base(ref setupInfo, mainForm)
        {
            this.Text = "Setup Info v" + version;
        }
    }
}
