using System.Collections.Generic;
using System.IO;

namespace HouseClient
{
    /// <summary>
    /// A file field of a multipart post, holding one listing image.
    /// </summary>
    public class FileTextField : TextField
    {
        /// <param name="fileNames">The file name to send for a field name; without one the
        /// image's own file name is sent.</param>
        public FileTextField(Dictionary<string, string> fileNames, HouseImage image, string fieldName, string contentType)
            : base(fieldName, null)
        {
            Image = image;
            ContentType = contentType;
            string fileName;
            if (fileNames == null || !fileNames.TryGetValue(fieldName, out fileName))
                fileName = Path.GetFileName(image.LocalImage);
            FileName = fileName;
        }

        public HouseImage Image { get; private set; }

        public string ContentType { get; private set; }

        public string FileName { get; private set; }
    }
}
