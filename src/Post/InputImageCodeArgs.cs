using System.Drawing;

namespace HouseClient
{
    /// <summary>
    /// A captcha the site class asks the user to read.
    /// </summary>
    public class InputImageCodeArgs
    {
        public InputImageCodeArgs(object sender, Image image, string prompt)
        {
            Sender = sender;
            Image = image;
            Prompt = prompt;
        }

        public object Sender { get; private set; }

        public Image Image { get; private set; }

        public string Prompt { get; private set; }
    }
}
