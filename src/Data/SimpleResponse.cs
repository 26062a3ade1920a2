/*
 * Single-value server reply. ResponseValue starts empty, and the sign-up flow treats only "1" as
 * success.
 */
namespace EasyIoTCloud.Data
{
    public class SimpleResponse
    {
        public SimpleResponse()
        {
            ResponseValue = "";
        }

        public string ResponseValue { get; set; }
    }
}
