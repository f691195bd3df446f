/*
 * Declares an annotation service that derives from BaseService and implements IAnnotationService
 * without adding members of its own.
 */
using System.Web;
using Melrovio.DallaTra.Configuration.ModelsConfig;
using Melrovio.DallaTra.CustomException;
using Melrovio.DallaTra.Factory;
using Melrovio.DallaTra.Portal.Model;
using Melrovio.DallaTra.Portal.Model.TableModel;
using Melrovio.DallaTra.Service.ModelMapper;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Util;
using OSIsoft.AF;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.Enumeration;
using OSIsoft.AF.Search;
using OSIsoft.AF.Time;

namespace Melrovio.DallaTra.Service.Service
{
    public class AnnotationService : BaseService, IAnnotationService
    {
    }
}
