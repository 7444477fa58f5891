/*
 * Captures a monitor to an image file through the native HydraCapture wrapper, using two
 * background threads. capture queues a request and signals the request thread, which grabs the
 * bitmap and, on success, passes the request to a save queue. The save thread then writes the file
 * and disposes the bitmap. initialize must run before anything is processed; until then, requests
 * only pile up in the queue. All callbacks run on these worker threads, not on the caller's
 * thread, and close only clears the flag that ends both loops.
 */
using com.telbeno.common.log;
using System;
using System.Collections.Concurrent;
using System.Threading;

public class DxCapture
{
    private Thread requestProcessorThread;
    private Thread saveProcessorThread;

    private ConcurrentQueue<Request> requestQueue = new ConcurrentQueue<Request>();
    private ConcurrentQueue<Request> saveQueue = new ConcurrentQueue<Request>();
    /// <summary>
    /// Both worker loops read this flag; once it is false, each thread exits after finishing its
    /// current pass.
    /// </summary>
    private bool running = true;

    /// <summary>
    /// Auto-reset events let a worker sleep until work arrives. A Set with no waiter stays
    /// signalled until the next WaitOne.
    /// </summary>
    private AutoResetEvent requestWait = new AutoResetEvent(false);
    private AutoResetEvent saveWait = new AutoResetEvent(false);

    private static readonly ILog logger = LoggerFactory.getLogger(typeof(DxCapture));

    private class Request
    {
        public string filename;
        public int monitor;
        public int width;
        public int height;
        public IntPtr bitmapPtr;
        public Action onCaptured;
        public Action onSaved;
        public Action<Exception> onFailed;
        public bool captured;
    }

    private class FileSave
    {
        public Request request;
    }

    public DxCapture()
    {

    }

    public void initialize()
    {
        try
        {
            HydraCapture.HydraCaptureWrapper.initialize();
        }
        catch (Exception e)
        {
            logger.EXCEPTION(LogCategory.GENERAL, e);
        }

        requestProcessorThread = new Thread(delegate ()
        {
            while (running)
            {
                try
                {
                    ProcessRequest();
                }
                catch(Exception)
                {
                    // An exception escaping a pass backs off for 100 ms before the loop tries
                    // again.
                    Thread.Sleep(100);
                }
            }
        });
        requestProcessorThread.IsBackground = true;
        requestProcessorThread.Priority = System.Threading.ThreadPriority.Highest;
        requestProcessorThread.Start();

        // Capturing and saving run on separate threads, so a new capture can proceed while an
        // earlier bitmap is still being written.
        saveProcessorThread = new Thread(delegate ()
        {
            while (running)
            {
                try
                {
                    ProcessSave();
                }
                catch (Exception)
                {
                    Thread.Sleep(100);
                }
            }
        });
        saveProcessorThread.IsBackground = true;
        saveProcessorThread.Priority = System.Threading.ThreadPriority.Normal;
        saveProcessorThread.Start();
    }

    private void ProcessRequest()
    {
        // Takes a queued request at once if there is one. Otherwise it waits up to 20 ms for a
        // signal and tries again, returning with nothing done if the queue is still empty.
        if(requestQueue.TryDequeue(out Request request) || (requestWait.WaitOne(20) && requestQueue.TryDequeue(out request)))
        {
            bool queued = false;
            try
            {
                int result = HydraCapture.HydraCaptureWrapper.capture(ref request.bitmapPtr, true, false, request.monitor, request.width, request.height);
                // The wrapper reports success with 0; any other value calls onFailed with a null
                // exception.
                request.captured = result == 0;
                if (request.captured)
                {
                    saveQueue.Enqueue(request);
                    queued = true;
                    saveWait.Set();
                    request.onCaptured?.Invoke();
                }
                else
                {
                    request.onFailed?.Invoke(null);
                }
            }
            catch(Exception e)
            {
                // Once queued, the bitmap belongs to the save thread, which disposes it. Only a
                // captured bitmap that never reached the queue is freed here.
                if (request.captured && !queued)
                {
                    disposeRequest(request);
                }
                request.onFailed?.Invoke(e);
            }
        }
    }

    private void disposeRequest(Request request)
    {
        try
        {
            if (request.bitmapPtr != IntPtr.Zero)
            {
                HydraCapture.HydraCaptureWrapper.dispose(request.bitmapPtr);
            }
        }
        catch (Exception)
        {

        }
    }

    private void ProcessSave()
    {
        if (saveQueue.TryDequeue(out Request request) || (saveWait.WaitOne(20) && saveQueue.TryDequeue(out request)))
        {
            try
            {
                int result = HydraCapture.HydraCaptureWrapper.save(request.bitmapPtr, request.filename);
                if (result == 0)
                {
                    request.onSaved?.Invoke();
                }
                else
                {
                    request.onFailed?.Invoke(null);
                }
            }
            catch (Exception e)
            {
                request.onFailed?.Invoke(e);
            }
            finally
            {
                // This runs whether saving succeeded, failed or threw, so each saved request
                // releases its bitmap once.
                disposeRequest(request);
            }
            return;
        }
    }

    public void capture(string filename, int monitor, int width, int height , Action onCaptured = null, Action onSaved = null, Action<Exception> onFailed = null)
    {
        Request request = new Request();
        request.filename = filename;
        request.width = width;
        request.height = height;
        request.monitor = monitor;
        request.onCaptured = onCaptured;
        request.onSaved = onSaved;
        request.onFailed = onFailed;
        requestQueue.Enqueue(request);
        requestWait.Set();
    }

    internal void close()
    {
        running = false;
    }
}
