/*
 * Four stages valued 0 to 3 in declaration order, NOT_STARTED first and FINISHED last.
 */
namespace PelnoTra.Models
{
    public enum OutboxStage
    {
        NOT_STARTED,
        FORM_RESPONSE_DATA,
        PHOTOS,
        FINISHED
    }
}
