/*
 * Names the three lifecycle states that SingletonRegistry records per singleton type.
 */
namespace Torrimex.Obdatra.SingletonManagement
{
    public enum InstantiationState
    {
        CURRENTLY_INSTANTIATING,
        INSTANTIATED,
        SPENT
    }
}
