/*
 * Error and warning properties that every response type must expose.
 */
namespace OpenAI
{
    public interface IResponse
    {
        public ApiError Error { get; set; }
        public string Warning { get; set; }
    }
}
