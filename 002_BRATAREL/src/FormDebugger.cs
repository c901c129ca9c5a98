/*
 * Builds one multi-line log entry for a multipart form list: an optional file name and size, the
 * section count, then one line per section by index. File sections show their file name and
 * content type, while data sections have their name and data read by reflection on non-public
 * fields.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public static class FormDebugger
{
    public static void LogFormData(List<IMultipartFormSection> form, byte[] fileData = null, string fileName = null)
    {
        var debugInfo = new StringBuilder();
        debugInfo.AppendLine("=== Form Data Debug Info ===");
        
        if (fileData != null)
        {
            debugInfo.AppendLine($"File: {fileName ?? "unnamed"}");
            // Size is the byte count divided by 1024, shown to two decimals; for example, 1536
            // bytes prints 1.50 KB.
            debugInfo.AppendLine($"File size: {fileData.Length / 1024f:F2} KB");
        }
        
        debugInfo.AppendLine($"Total form sections: {form.Count}");
        debugInfo.AppendLine("\nForm Sections:");
        
        for (int i = 0; i < form.Count; i++)
        {
            var section = form[i];
            
            // A section of any other type gets no line, but its index is still used up.
            if (section is MultipartFormFileSection fileSection)
            {
                debugInfo.AppendLine($"  {i}: File - {fileSection.fileName} ({fileSection.contentType})");
            }
            else if (section is MultipartFormDataSection dataSection)
            {
                // Use reflection to access private fields
                var type = dataSection.GetType();
                var nameField = type.GetField("name", BindingFlags.NonPublic | BindingFlags.Instance);
                var dataField = type.GetField("data", BindingFlags.NonPublic | BindingFlags.Instance);
                
                // If a field is not found or holds null, the null-conditionals fall back to
                // unknown.
                string name = nameField?.GetValue(dataSection)?.ToString() ?? "unknown";
                string data = dataField?.GetValue(dataSection)?.ToString() ?? "unknown";
                
                debugInfo.AppendLine($"  {i}: Data - {name}={data}");
            }
        }
        
        debugInfo.AppendLine("=========================");
        Debug.Log(debugInfo.ToString());
    }
}
