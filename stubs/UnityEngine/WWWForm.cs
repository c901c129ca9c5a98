// Stands in for UnityEngine.WWWForm: fields and files of a form, sent url-encoded, or as multipart/form-data once it holds a file.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    /// <summary>
    /// Sections keep their add order; the body is URL-encoded name=value pairs joined by &amp;
    /// until any file is added, then multipart using one boundary per form.
    /// </summary>
    public class WWWForm
    {
        private readonly List<IMultipartFormSection> _sections = new List<IMultipartFormSection>();
        private readonly byte[] _boundary = UnityWebRequest.GenerateBoundary();
        private bool _hasFile;

        public void AddField(string fieldName, string value) => _sections.Add(new MultipartFormDataSection(fieldName, value ?? ""));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            _hasFile = true;
            _sections.Add(new MultipartFormFileSection(fieldName, contents, fileName, mimeType));
        }

        internal byte[] data => _hasFile
            ? UnityWebRequest.SerializeFormSections(_sections, _boundary)
            : Encoding.UTF8.GetBytes(string.Join("&", _sections.Select(s =>
                UnityWebRequest.EscapeURL(s.sectionName) + "=" + UnityWebRequest.EscapeURL(Encoding.UTF8.GetString(s.sectionData)))));

        internal string contentType => _hasFile
            ? "multipart/form-data; boundary=" + Encoding.ASCII.GetString(_boundary)
            : "application/x-www-form-urlencoded";
    }
}
