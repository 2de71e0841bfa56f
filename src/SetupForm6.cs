namespace _1258_Manager
{
    /// <summary>
    /// Setup dialog for layout 6 of the 1258; the fields are those of layout 3.
    /// </summary>
    public class SetupForm6 : SetupForm3
    {
        public SetupForm6(ref SetupInfo setupInfo, Form1 mainForm) : base(ref setupInfo, mainForm)
        {
            this.Text = "Setup Info v6";
        }
    }
}
