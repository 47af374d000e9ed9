/*
 * Declares an empty public class with no fields, properties or methods.
 */
using ControllerLib.Business.Model;
using Common;
using static ControllerLib.Business.Function.DuFunction;

namespace ControllerLib.Business.Function
{
    public class CheckZeroSucceed
    {
    }
}
