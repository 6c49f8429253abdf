/*
 * Runs ViDi stream processing on background threads, one per ViDiWorker, each one either fixed to
 * a single GPU or left to any GPU. A caller fills a ViDiWorkItem, hands it to one or more workers
 * through EnqueueItem, and waits on its Completed event. The worker wakes, drains its queue, runs
 * ProcessStream, and writes Result, Sample and Message back before signalling. Because the same
 * item may sit in several queues, workers lock the item and check its Started flag so only one of
 * them processes it. Start must be called before items are served.
 */
using Cognex.VisionPro;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using ViDi2;

namespace RalveLix
{
    internal class ViDiWorkItem
    {
        public IStream Stream { get; set; }
        public List<IImage> Images { get; set; }
        public List<int> GPUs { get; set; }

        /// <summary>
        /// The worker sets this once, after Result, Sample and Message are written, so a waiter can
        /// read them as soon as it fires.
        /// </summary>
        public ManualResetEvent Completed { get; } = new ManualResetEvent( false );

        public ISample Sample { get; set; }

        /// <summary>
        /// Stays Reject until a worker processes the item.
        /// </summary>
        public CogToolResultConstants Result { get; set; } = CogToolResultConstants.Reject;

        public string Message { get; set; } = string.Empty;

        // for worker purposes internal
        public bool Started { get; set; } = false;
    }

    internal class ViDiWorker
    {
        public int GPUIndex { get; set; } = -1;
        public string ThreadName { get; set; } = string.Empty;

        ManualResetEvent _notifier = new ManualResetEvent( false );
        ConcurrentQueue<ViDiWorkItem> _queue = new ConcurrentQueue<ViDiWorkItem>();
        Thread _thread;
        /// <summary>
        /// Stop sets this; the thread checks it before each drain, so it wins over pending work.
        /// </summary>
        ManualResetEvent _terminate = new ManualResetEvent( false );

        public void Start()
        {
            _thread = new Thread( _Run );
            _thread.Start();
        }

        /// <summary>
        /// Must follow Start, because _thread is joined here. Items still queued when the thread
        /// ends are removed without processing, and their Completed is never set.
        /// </summary>
        public void Stop()
        {
            _terminate.Set();
            _thread.Join();
            // empty queue
            while ( _queue.TryDequeue( out _ ) )
            {
            }
        }

        public void EnqueueItem( ViDiWorkItem item )
        {
            _queue.Enqueue( item );
            // The notifier is set after Enqueue, so the item is already in the queue when the
            // thread wakes.
            _notifier.Set();
        }

        protected void _Run()
        {
            Log.Debug( "ViDi GPU process " + ThreadName + " starting..." );

            while ( true )
            {
                WaitHandle.WaitAny( new WaitHandle[] { _notifier, _terminate } );
                // WaitOne(0) only polls. Termination is checked before the queue, so queued items
                // are left for Stop to discard.
                if ( _terminate.WaitOne( 0 ) )
                {
                    Log.Debug( "ViDi GPU process " + ThreadName + " shutting down..." );
                    break;
                }
                // The notifier is reset before draining, so an item enqueued during the drain sets
                // it again and causes another pass instead of being missed.
                _notifier.Reset();
                while ( _queue.TryDequeue( out ViDiWorkItem item ) )
                {
                    // Attempt here to grab the item by using TryEnter with a timeout of 50 ms and NO waiting in the loop as 
                    // listing in a loop defeats the multi thread concept by forcing a thread to process all images.
                    // However we are using TryEnter here to let us grab all the item we can/should/want

                    bool lockRes = false;
                    // If another worker holds the item for more than 50 ms, lockRes stays false
                    // and this worker just drops the item from its own queue.
                    Monitor.TryEnter( item, 50, ref lockRes );
                    try
                    {
                        if ( lockRes )
                        {
                            // Started is read and set only under the item's lock, so at most one
                            // worker processes an item that was enqueued to several workers.
                            if ( !item.Started )
                            {
                                item.Started = true;

                                // Reset, Stop and then Start make the timing for this item start
                                // from zero.
                                CogStopwatch sw = new CogStopwatch();
                                sw.Reset();
                                sw.Stop();
                                sw.Start();
                                string gpuTxt = GPUIndex >= 0 ? string.Format( "GPU {0}", GPUIndex ) : "any GPU";

                                Log.Debug( ThreadName + " Processing ViDi stream [" + item.Stream.Name + "] on " + gpuTxt + "..." );
                                // make sure list contains GPU
                                List<int> GPUs = null;
                                // A negative GPUIndex leaves the list null, which is logged as any
                                // GPU.
                                if ( GPUIndex >= 0 )
                                {
                                    GPUs = new List<int> { GPUIndex };
                                }
                                item.Result = ProcessStream( item.Stream, item.Images, GPUs, out ISample sample, out string message );
                                item.Sample = sample; // output the sample
                                item.Message = message;
                                // Signalled before the timing log, so waiters are released as soon
                                // as the outputs are set.
                                item.Completed.Set();
                                sw.Stop();

                                Log.Debug( $"{ThreadName} Processing ViDi Stream [{item.Stream.Name}] on {gpuTxt} took {sw.Milliseconds} ms" );
                            }
                            else
                            {
                                Log.Debug( $"{ThreadName} ViDi stream [{item.Stream.Name}] was already picked up by another thread" );
                            }
                        }

                    }
                    catch ( System.Exception ex )
                    {
                        Log.Error( "Exception processing ViDi Stream [" + item.Stream.Name + "]: " + ex.Message, ex );
                    }
                    finally
                    {
                        if ( lockRes )
                        {
                            //lock is acquired so we need to exit it
                            Monitor.Exit( item );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns Accept only when the stream has tools, processing yields a sample, and that
        /// sample has at least one marking. Every other path returns Error, with message saying
        /// why.
        /// </summary>
        protected static CogToolResultConstants ProcessStream( IStream stream, List<IImage> images, List<int> gpus, out ISample sample, out string message )
        {
            message = string.Empty;
            var result = CogToolResultConstants.Accept;
            sample = null;

            if ( stream.Tools == null )
            {
                message = string.Format( "Stream [{0}] contains no tools!", stream.Name );
                Log.Error( message );
                return CogToolResultConstants.Error;
            }

            try
            {
                // Process , with a retry-once possibility 

                try
                {
                    // A single image goes through stream.Process directly. Any other count,
                    // including zero, builds a sample, adds each image in list order and then
                    // processes it.
                    if ( images.Count == 1 )
                        sample = stream.Process( images[ 0 ], "", gpus );
                    else
                    {
                        sample = stream.CreateSample();
                        foreach ( IImage image in images )
                            sample.AddImage( image );
                        sample.Process( null, gpus );
                    }
                }
                catch ( ViDi2.RuntimeException ex )
                {
                    // When the RuntimeException message contains "restart", the logs are flushed
                    // and the application is restarted; Error is returned if Restart comes back.
                    message = ex.Message;
                    Log.Error( string.Format( "ViDi exception processing image: {0}", ex.Message ), ex );
                    // Restart if exception cite "restart" in its message
                    if ( message.Contains( "restart" ) )
                    {
                        Log.Error( $"Restarting {GlobalSettings.AppName}..." );
                        Utils.FlushLogs(); // FlushLogs here since we' re going to restart
                        Utils.Restart();
                    }
                    return CogToolResultConstants.Error;
                }

                if ( sample == null )
                {
                    message = "Unable to process image!";
                    Log.Error( message );
                    return CogToolResultConstants.Error;
                }
                if ( sample.Markings == null || sample.Markings.Count == 0 )
                {
                    message = "No markings found in sample!";
                    Log.Error( message );
                    return CogToolResultConstants.Error;
                }
            }
            catch ( System.Exception e )
            {
                // Any other exception ends here and gives Error with the exception text; a null
                // images list is one example.
                message = e.Message;
                Log.Error( message );
                return CogToolResultConstants.Error;
            }
            return result;
        }

        /// <summary>
        /// The logger is named after ViDiWorker and shared by all workers.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
    }
}
