/*
 * Lists the measures a chart can show, numbered from 1 to 4.
 */
namespace Melrovio.DallaTra.Portal.Model
{
    public enum InformationGraphics
    {
        Duration = 1,
        Amount =2,
        LossT = 3,
        LossM = 4,
    }
}
