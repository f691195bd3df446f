/*
 * Turns an InformationGraphics value into its Portuguese display label.
 */
namespace Melrovio.DallaTra.Portal.Model
{
    public static class InformationGraphicsDescription
    {
        public static string Description(InformationGraphics informationGraphics)
        {
            switch (informationGraphics)
            {
                case InformationGraphics.Duration: return "Duração";
                case InformationGraphics.Amount: return "Quantidade";
                case InformationGraphics.LossT: return "Perdas T";
                case InformationGraphics.LossM: return "Perdas m³";
                // A value outside the four members falls back to ToString, which gives its number:
                // 7 becomes "7".
                default: return informationGraphics.ToString();
            }
        }
    }
}
