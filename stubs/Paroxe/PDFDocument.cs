// Stands in for PDF Renderer's document types (Paroxe.PdfRenderer): the document is read for its page count and page
// sizes (the /Type /Page objects and their /MediaBox, in points); pages render as blank textures of the asked size.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

namespace Paroxe.PdfRenderer
{
    public class PDFDocument : System.IDisposable
    {
        static readonly Vector2 Letter = new Vector2(612f, 792f);
        readonly List<Vector2> pageSizes = new List<Vector2>();

        // A page without its own /MediaBox takes the first one in the file (as inherited from its page tree), else US Letter.
        public PDFDocument(byte[] buffer)
        {
            var text = Encoding.Latin1.GetString(buffer ?? new byte[0]);
            var box = new Regex(@"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]");
            var first = box.Match(text);
            var fallback = first.Success ? Size(first) : Letter;
            foreach (Match page in new Regex(@"/Type\s*/Page\b").Matches(text))
            {
                int start = System.Math.Max(0, text.LastIndexOf("obj", page.Index, System.StringComparison.Ordinal));
                int end = text.IndexOf("endobj", page.Index, System.StringComparison.Ordinal);
                var m = box.Match(text, start, (end < 0 ? text.Length : end) - start);
                pageSizes.Add(m.Success ? Size(m) : fallback);
            }
        }

        static Vector2 Size(Match m)
        {
            float F(int i) => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture);
            return new Vector2(Mathf.Abs(F(3) - F(1)), Mathf.Abs(F(4) - F(2)));
        }

        public int GetPageCount() => pageSizes.Count;

        public PDFRenderer Renderer { get; } = new PDFRenderer();

        public PDFPage GetPage(int pageIndex) => new PDFPage(this, pageIndex);

        public Vector2 GetPageSize(int pageIndex) => pageSizes[pageIndex];

        public void Dispose() => pageSizes.Clear();
    }

    public class PDFRenderer
    {
        public Texture2D RenderPageToTexture(PDFPage page, int width, int height) => new Texture2D(width, height);
    }

    public class PDFPage
    {
        public PDFDocument Document { get; }
        public int PageIndex { get; }

        public PDFPage(PDFDocument document, int pageIndex)
        {
            Document = document;
            PageIndex = pageIndex;
        }

        public Vector2 GetPageSize(float scale = 1f) => Document.GetPageSize(PageIndex) * scale;
    }

    // A GET request whose downloaded bytes are the document.
    public class PDFWebRequest : UnityWebRequest
    {
        public PDFWebRequest(string url) : base(url, kHttpVerbGET)
        {
            downloadHandler = new DownloadHandlerBuffer();
        }

        public byte[] bytes => downloadHandler.data;
    }
}
