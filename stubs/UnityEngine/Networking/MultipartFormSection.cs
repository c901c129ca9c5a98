// Stands in for UnityEngine.Networking.IMultipartFormSection, MultipartFormDataSection and MultipartFormFileSection:
// the parts of a multipart/form-data body (see UnityWebRequest.SerializeFormSections).
using System.Text;

namespace UnityEngine.Networking
{
    public interface IMultipartFormSection
    {
        string sectionName { get; }
        byte[] sectionData { get; }
        string fileName { get; }
        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        private readonly string name;
        private readonly string data;

        /// <summary>
        /// Unity throws ArgumentException on empty data; this stub accepts it.
        /// </summary>
        public MultipartFormDataSection(string name, string data)
        {
            this.name = name;
            this.data = data;
        }

        public string sectionName => name;
        public byte[] sectionData => Encoding.UTF8.GetBytes(data);
        public string fileName => null;
        public string contentType => null;
    }

    public class MultipartFormFileSection : IMultipartFormSection
    {
        private readonly string name;
        private readonly byte[] data;

        /// <summary>
        /// Unity replaces empty fileName and contentType with file.dat and
        /// application/octet-stream; kept here.
        /// </summary>
        public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
        {
            this.name = name;
            this.data = data;
            this.fileName = fileName;
            this.contentType = contentType;
        }

        public string sectionName => name;
        public byte[] sectionData => data;
        public string fileName { get; }
        public string contentType { get; }
    }
}
