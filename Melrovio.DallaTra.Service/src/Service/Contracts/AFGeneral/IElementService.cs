/*
 * Contract for element lookups in the AF database by template, base template, category, request,
 * ID or parent path, plus saving area and sub-area elements and reading and updating line
 * elements. Members returning AFElement expose AF SDK objects, while those returning ElementAF use
 * the portal model.
 */
using System;
using System.Collections.Generic;
using Melrovio.DallaTra.Portal.Model.RequestModel;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.PI;
using OSIsoft.AF.Search;
using Melrovio.DallaTra.Portal.Model.AssetMonitoringSystem;

namespace Melrovio.DallaTra.Service.Service.Contracts.AFGeneral
{
    public interface IElementService
    {
        IEnumerable<AFElement> GetAFElementsByTemplate(string templateName);

        /// <summary>
        /// parentName is optional and defaults to null.
        /// </summary>
        IEnumerable<AFElement> GetAFElementsByRequest(RequestElements request, string parentName = null);

        List<ElementAF> GetElementAFsByRequest(RequestElements requestElements);

        List<ElementAF> GetElementAFsByRequestAndBaseTemplate(RequestElements requestElements);

        ElementAF GetElementAFByID(Guid id);

        IEnumerable<ElementAF> GetElementChildren(RequestElements request);
        IEnumerable<AFElement> GetAFElementChildren(string pathElement);
        IEnumerable<AFElement> GetAFElementsByCategory(string categoryName);
        AFElement GetAFElementByID(Guid id);
        /// <summary>
        /// Overload of GetAFElementsByCategory that also receives an AFElement alongside the
        /// category name.
        /// </summary>
        IEnumerable<AFElement> GetAFElementsByCategory(string categoryName, AFElement element);

        void SaveElementsAreaSubArea();
        List<AFElement> GetAFElementsByBaseTemplate(string baseTemplateName);
        IEnumerable<AFElement> GetAFElementsByRequestWithBaseTemplate(RequestElements request);
        IList<ElementAF> GetElementsLines();
        void UpdateElementLines(List<ElementAF> listElementsNovo);
    }
}
