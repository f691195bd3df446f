/*
 * Builds the application's single Unity container and maps each service interface to its
 * implementation. It then installs the container as the Web API dependency resolver, so controller
 * constructors receive these services. RegisterComponents must run at startup before any
 * controller is created or any service is resolved through Container.
 */
using Melrovio.DallaTra.Service;
using Melrovio.DallaTra.Service.Service;
using Melrovio.DallaTra.Service.Service.Contracts.AFGeneral;
using Melrovio.DallaTra.Service.Service.Contracts.AFTable;
using Melrovio.DallaTra.Service.Service.Contracts.Regular;
using Melrovio.DallaTra.Service.Singleton;
using System.Web.Http;
using System.Web.Mvc;
using Unity;
using Unity.WebApi;

namespace Melrovio.DallaTra.Portal
{
    public static class UnityConfig
    {
        /// <summary>
        /// Static and created when the type loads, so the registrations made below and the
        /// resolution done in Application_Start use this same container.
        /// </summary>
        private static readonly UnityContainer container = new UnityContainer();
        public static UnityContainer Container { get { return container; } }
        public static void RegisterComponents()
        {
            // RegisterType without a lifetime manager gives a fresh instance for every resolution.
            container.RegisterType<IAnalysisService, AnalysisService>();
            container.RegisterType<IAnnotationService, AnnotationService>();
            container.RegisterType<IElementService, ElementService>();
            container.RegisterType<IAttributeService, AttributeService>();
            // RegisterSingleton keeps one instance for the container's lifetime, shared by all
            // concurrent requests, so any state it holds is seen by every caller.
            container.RegisterSingleton<IEventFrameService, EventFrameService>();
            container.RegisterType<ISecurityService, SecurityService>();
            container.RegisterType<ITemplateService, TemplateService>();
            container.RegisterType<IMenuService, MenuService>();
            container.RegisterSingleton<IActionService, ActionService>();
            container.RegisterSingleton<IAreaService, AreaService>();
            container.RegisterType<ICauseService, CauseService>();
            container.RegisterType<ICauseRootService, CauseRootService>();
            container.RegisterType<ICauseDirectService, CauseDirectService>();
            container.RegisterType<IComponentService, ComponentService>();
            container.RegisterType<IDisciplineService, DisciplineService>();
            container.RegisterType<IEventService, EventService>();
            container.RegisterType<IFailModeService, FailModeService>();
            container.RegisterType<IPermissionService, PermissionService>();
            container.RegisterType<IPermissionIdentityService, PermissionIdentityService>();
            container.RegisterType<IResponsibleMaintenanceService, ResponsibleMaintenanceService>();
            container.RegisterType<IResponsibleProcessService, ResponsibleProcessService>();
            container.RegisterType<ISubAreaService, SubAreaService>();
            container.RegisterSingleton<ILineService, LineService>();
            container.RegisterSingleton<IScheduledStopService, ScheduledStopService>();
            container.RegisterSingleton<IMotiveService, MotiveService>();
            // Registered as transient, but Application_Start resolves it once and starts queue
            // checking on that single instance.
            container.RegisterType<IQueueHandler, QueueHandler>();
            //
            //REGULAR
            //
            container.RegisterType<IAuthorizeService, AuthorizeService>();
            container.RegisterSingleton<IEmailService, EmailService>();
            container.RegisterType<IGraphicService, GraphicService>();
            container.RegisterType<IUserService, UserService>();
            // This is the last mapping. The statement that follows hands the container to Web API,
            // which from then on builds each ApiController through Unity and resolves interfaces
            // like IActionService from these mappings.
            container.RegisterType<IForecastWorksheetUploadService, ForecastWorksheetUploadService>();


            //Web Api Configuration
            GlobalConfiguration.Configuration.DependencyResolver = new UnityDependencyResolver(container);
        }
    }
}
