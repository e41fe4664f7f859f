using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;

namespace SyneVio
{
    /// <summary>
    /// Helpers shared by the library: embedded resources, images and number clean-up.
    /// </summary>
    public static class Common
    {
        public static void DebugOut(string output)
        {
            Statics.DebugOut(output);
        }

        private static Stream GetResourceStream(string name)
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            if (stream == null)
                throw new FileNotFoundException("Resource not found: " + name);
            return stream;
        }

        /// <summary>
        /// The text of an embedded resource, such as "SqlScript.sql".
        /// </summary>
        public static string GetResourceString(string name)
        {
            using (StreamReader reader = new StreamReader(GetResourceStream(name), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// A new bitmap of the embedded image "name.png" on each call; the caller disposes it.
        /// </summary>
        public static Bitmap GetResourceSharedImage(string name)
        {
            using (Stream stream = GetResourceStream(name + ".png"))
            using (Bitmap bitmap = new Bitmap(stream))
                return new Bitmap(bitmap);
        }

        public static Icon GetResourceIcon(string name)
        {
            using (Stream stream = GetResourceStream(name + ".ico"))
                return new Icon(stream);
        }

        /// <summary>
        /// Loads the image into memory, so the file is not kept open.
        /// </summary>
        public static Image ImageFromFile(string path)
        {
            using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(path)))
            using (Image image = Image.FromStream(stream))
                return new Bitmap(image);
        }

        /// <summary>
        /// Keeps the digits and a plus sign, so "+1 (555) 010-0100" becomes "+15550100100".
        /// </summary>
        public static string CleanNumber(string number)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in number ?? "")
                if (char.IsDigit(c) || c == '+')
                    sb.Append(c);
            return sb.ToString();
        }

        /// <summary>
        /// The user's name with every character that is not a letter or digit replaced by '_',
        /// so it can name an IPC channel.
        /// </summary>
        public static string NormalizedUsername
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (char c in Environment.UserName)
                    sb.Append(char.IsLetterOrDigit(c) ? c : '_');
                return sb.ToString();
            }
        }
    }
}
