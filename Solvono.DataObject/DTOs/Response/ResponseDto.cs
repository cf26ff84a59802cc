/*
 * Wraps a payload of any type T with an integer status and a message.
 */
namespace Solvono.DataObject.DTOs.Response
{
    public class ResponseDto<T>
    {
        public int Status { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}
