using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Web.Http;

namespace Melrovio.DallaTra.Portal.Areas.HelpPage
{
    public static class HelpPageConfigurationExtensions
    {
        private const string SamplesKey = "MS_HelpPageSamples";

        /// <summary>
        /// Registers the sample shown for every API that speaks this media type.
        /// </summary>
        public static void SetSampleForMediaType(this HttpConfiguration config, object sample, MediaTypeHeaderValue mediaType)
        {
            config.GetHelpPageSamples()[mediaType.MediaType] = sample;
        }

        /// <summary>
        /// The registered samples, keyed by media type.
        /// </summary>
        public static IDictionary<string, object> GetHelpPageSamples(this HttpConfiguration config)
        {
            return (IDictionary<string, object>)config.Properties.GetOrAdd(SamplesKey, k => new Dictionary<string, object>());
        }
    }
}
