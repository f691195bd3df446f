using System.Linq;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.RequestModel;
using Melrovio.DallaTra.Service.Service;
using Xunit;

namespace MelrovioDallaTra.Tests
{
    public class AssetRulesTests
    {
        /// <summary>
        /// The element search: every given token must hold; a name is a pattern (no implied wildcard); a path
        /// reaches all descendants, relative or full, while a parent name reaches only its children.
        /// </summary>
        [Fact]
        public void ElementSearch_EveryTokenHolds()
        {
            var service = new ElementService(null);
            string[] Find(RequestElements r, string parent = null) => service.GetAFElementsByRequest(r, parent).Select(e => e.Name).ToArray();

            Assert.Subset(Find(new RequestElements()).ToHashSet(), new[] { "Hydro - Telvatec", "Linha 1", "Hidrato", "Equipamento 01", "Bomba 01" }.ToHashSet());
            Assert.Equal(new[] { "Hidrato", "Hidrato" }, Find(new RequestElements { Name = "Hidrato" }));
            Assert.Empty(Find(new RequestElements { Name = "Hidr" }));
            Assert.Equal(new[] { "Hidrato", "Hidrato" }, Find(new RequestElements { Name = "Hidr*" }));
            Assert.Equal(new[] { "Hidrato", "Equipamento 01", "Bomba 01" }, Find(new RequestElements { Path = @"Hydro - Telvatec\Linha 1" }));
            Assert.Equal(new[] { "Hidrato", "Equipamento 01", "Bomba 01" }, Find(new RequestElements { Path = @"\\PIAF01\DallaTra\Hydro - Telvatec\Linha 1" }));
            Assert.Equal(new[] { "Bomba 01" }, Find(new RequestElements { Path = @"Hydro - Telvatec\Linha 1", TemplateName = "Bomba" }));
            Assert.Empty(Find(new RequestElements { Path = @"Hydro - Telvatec\Linha 2", CategoryName = "Tipo Equipamento" }));
            Assert.Equal(new[] { "Bomba 01" }, Find(new RequestElements { CategoryName = "Tipo Equipamento", Name = "B*" }));
            Assert.Equal(new[] { "Linha 1", "Linha 2" }, Find(new RequestElements(), "Hydro - Telvatec"));
            Assert.Contains("Hydro - Telvatec", service.GetAFElementChildren("").Select(e => e.Name));
        }

        /// <summary>
        /// The configured order (a comma list): listed names first, matched without case and spaces, each once;
        /// unknown names skipped; the others after, in their incoming order.
        /// </summary>
        [Fact]
        public void AttributeOrder_FollowsTheConfiguredList()
        {
            var attributes = new[] { "Observações", "Evento", "área", "Linha", "Disciplina" }.Select(n => new AttributeAF(n, null)).ToList();
            var ordered = new AttributeService(null).orderByDescription(attributes, "Linha,ÁREA,Nada,Linha, Evento".Split(',').ToList());
            Assert.Equal(new[] { "Linha", "área", "Evento", "Observações", "Disciplina" }, ordered.Select(a => a.Name));
        }
    }
}
