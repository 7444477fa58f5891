/*
 * Declares the pool manager for PoolObjectBehaviour, adding nothing to its generic base.
 */
namespace QuavoVia.Pool
{
    public class PoolManager : PoolManagerGeneric<PoolObjectBehaviour>
    {
    }
}
