/*
 * Creates a new IBloodsuger; the tests make a new one for each login.
 */
namespace Aurelia.Interface.Bloodsuger
{
    public interface IBloodsugerFactory
    {
        IBloodsuger CreateBloodsugerBehave();
    }
}
