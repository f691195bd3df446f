/*
 * Declares no members, so any class can implement it as is.
 */
namespace Melrovio.DallaTra.Service.Service.Contracts.AFGeneral
{
    public interface IAnnotationService
    {
    }
}
