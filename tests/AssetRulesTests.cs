using System.Linq;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Service.Service;
using Xunit;

namespace MelrovioDallaTra.Tests
{
    public class AssetRulesTests
    {
        /// <summary>
        /// The configured order (a comma list): listed names first, matched without case and spaces, each once;
        /// unknown names skipped; the others after, in their incoming order.
        /// </summary>
        [Fact]
        public void AttributeOrder_FollowsTheConfiguredList()
        {
            var attributes = new[] { "Observações", "Evento", "área", "Linha", "Disciplina" }.Select(n => new AttributeAF(n, null)).ToList();
            var ordered = new AttributeService(null).OrderByNameList(attributes, "Linha,ÁREA,Nada,Linha, Evento".Split(',').ToList());
            Assert.Equal(new[] { "Linha", "área", "Evento", "Observações", "Disciplina" }, ordered.Select(a => a.Name));
        }
    }
}
