/*
 * Snapshot of an exception whose InnerException nests the same type, forming a chain of causes.
 */
namespace ApiClient.DTO.Exceptions
{
    public class RuntimeExceptionDTO : DTOBase
    {
        public string Message { get; set; }

        public string StackTrace { get; set; }

        public string Type { get; set; }

        public RuntimeExceptionDTO InnerException { get; set; }
    }
}
