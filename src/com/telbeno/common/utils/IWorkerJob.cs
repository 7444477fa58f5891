namespace com.telbeno.common.utils
{
    /// <summary>
    /// A unit of work that WorkerManager runs on one of its worker threads.
    /// </summary>
    public interface IWorkerJob
    {
        void execute();
    }
}
