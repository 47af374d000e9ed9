namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 导管属性 of a scale (ScaleAttribute.Conduit); nothing reads its members yet.
    /// </summary>
    public class ConduitAttribute
    {
    }
}
