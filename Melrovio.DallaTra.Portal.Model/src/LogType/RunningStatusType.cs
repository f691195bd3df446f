namespace Melrovio.DallaTra.Portal.Model.LogType
{
    /// <summary>
    /// Event states read from the same status attribute as Enums.EnumStatusEvent.
    /// </summary>
    public enum RunningStatusType
    {
        Pointment = (int)Enum.Enums.EnumStatusEvent.CREATED
    }
}
