namespace _1258_Manager
{
    /// <summary>
    /// Setup dialog for layout 4 of the 1258; the fields are those of layout 3.
    /// </summary>
    public class SetupForm4 : SetupForm3
    {
        public SetupForm4(ref SetupInfo setupInfo, Form1 mainForm) : base(ref setupInfo, mainForm)
        {
            this.Text = "Setup Info v4";
        }
    }
}
