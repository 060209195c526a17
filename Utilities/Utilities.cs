/*
 * Buffers log messages as small JSON records, one file each, under waavelog/logs through a
 * pluggable FileSystem, and runs a background loop that posts each file to a URL and deletes it
 * once it is sent. A single shared instance moves through NotRunning, Starting, Running and
 * Stopping, with every transition taken under syncState. Starting sets the file system and URL,
 * reads or creates a persistent id, stamps the run, creates the logs folder and then enters the
 * upload loop. Messages are written only while the state is Running. The file also defines dialog
 * data and a failure-reason enum.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Utilities
{
    public class TalderoLogger
    {
        private enum RunningState { NotRunning, Starting, Running, Stopping };
        /// <summary>
        /// Every member throws unless a subclass overrides it, so an implementation must override
        /// each one the logger calls; names are relative paths such as "waavelog/logs".
        /// </summary>
        public abstract class FileSystem
        {
            public virtual async Task<bool> FolderExists(string name)
            {
                throw new InvalidOperationException("You need to provide an override for this method");
            }

            public virtual async Task<bool> CreateFolder(string name)
            {
                throw new InvalidOperationException("You need to provide an override for this method");
            }

            public virtual async Task<bool> FileExists(string name)
            {
                throw new InvalidOperationException("You need to provide an override for this method");
            }
            public virtual async Task<bool> CreateFile(string name, string content)
            {
                throw new InvalidOperationException("You need to provide an override for this method");
            }
            public virtual async Task<string> ReadFile(string name)
            {
                throw new InvalidOperationException("You need to provide an override for this method");
            }

            /// <summary>
            /// The upload loop passes each returned string straight back to ReadFile and
            /// DeleteFile, so the names must be usable as paths.
            /// </summary>
            public virtual async Task<IList<string>> GetFiles(string name)
            {
                throw new InvalidOperationException("You need to provide an override for this method");
            }

            public virtual async Task<bool> DeleteFile(string name)
            {
                throw new InvalidOperationException("You need to provide an override for this method");
            }

        };

        private enum MessageType { Verbose, Info, Error, Critical };

        FileSystem _fs;
        string _url;
        /// <summary>
        /// Single instance that all the static entry points route to.
        /// </summary>
        static TalderoLogger instance = new TalderoLogger();
        RunningState instanceState = RunningState.NotRunning;

        object syncState = new object();

        private TalderoLogger()
        {

        }


        /// <summary>
        /// Runs until it sees Stopping at the top of a pass; the continuation set up in StartThread
        /// then returns the state to NotRunning.
        /// </summary>
        private async Task TheThread()
        {
            lock (syncState)
            {
                instanceState = RunningState.Running;
            }

            while (true)
            {

                var error = false;
                // The network call reports failure through this callback, which sets the captured
                // flag for the check below.
                Action<FailureReason> errorFunc = (r) => { error = true; };

                // retrieve files
                lock (syncState)
                {
                    if (instanceState == RunningState.Stopping)
                        return;
                }

                var files = await _fs.GetFiles("waavelog/logs");
                error = false;
                foreach (var f in files)
                {
                    var fileContent = await _fs.ReadFile(f);
                    // A null read ends the pass, leaving this file and any later ones for the next
                    // pass.
                    if (fileContent != null)
                    {
                        // Empty files skip the upload but are still deleted.
                        if (fileContent.Length > 0)
                        {
                            await TalderoNetwork.doJsonPostFromUrl<object>(_url, fileContent, errorFunc,
                            timeoutInSeconds: 10);
                            // On a failed post the file is kept and retried on a later pass, after
                            // the delay.
                            if (error)
                                break; // block, wait for 5 seconds before retrying
                        }

                        await _fs.DeleteFile(f);
                    }
                    else
                        break;
                }

                // Because the Stopping check runs only once per pass, a stop takes effect only
                // after this delay and any uploads still in flight.
                await Task.Delay(5000);
                // block, wait for 5 seconds before upload new files
            }
        }
        /// <summary>
        /// immutable persists across runs in waavelog/immutable, runStamp changes with each start,
        /// and fileNumber numbers the files within a run.
        /// </summary>
        string immutable;
        string runStamp;
        long fileNumber;

        /// <summary>
        /// Creates the folder and id file when they are missing, storing the current file time, and
        /// throws OperationCanceledException if either cannot be created.
        /// </summary>
        async Task<string> GetImmutable()
        {
            if (!(await _fs.FolderExists("waavelog")))
            {
                if (!(await _fs.CreateFolder("waavelog")))
                {
                    throw new OperationCanceledException("Couldn't create waavelog folder");
                }
            }
            if(!(await _fs.FileExists("waavelog/immutable"))){
                if (!(await _fs.CreateFile("waavelog/immutable", (DateTime.Now.ToFileTime()).ToString())))
                {
                    throw new OperationCanceledException("Couldn't create immutable file");
                }
            }
            return await _fs.ReadFile("waavelog/immutable");
        }
        /// <summary>
        /// Returns at once; the work happens in chained continuations, and the state stays Starting
        /// until the loop sets Running.
        /// </summary>
        private void StartThread()
        {
            GetImmutable().ContinueWith(new Action<Task<string>>((immutableTask) =>
            {
                // A failure of GetImmutable ends the start, so a later start can try again.
                if (immutableTask.IsFaulted)
                {
                    lock (syncState)
                    {
                        instanceState = RunningState.NotRunning;
                    }
                    return;
                }
                // Both values are set before the loop marks the logger Running, so every written
                // record carries them.
                immutable = immutableTask.Result;
                runStamp = DateTime.Now.Ticks.ToString();
                _fs.CreateFolder("waavelog/logs").ContinueWith(new Action<Task<bool>>((r2) =>
                {
                    // Starts once the logs-folder call has finished.
                    TheThread().ContinueWith(new Action<Task>((r) =>
                    {

                        // Runs however the loop ends, so a later start is possible.
                        lock (syncState)
                        {
                            instanceState = RunningState.NotRunning;
                        }
                    })).ConfigureAwait(false);
                })).ConfigureAwait(false);
            })).ConfigureAwait(false);


        }

        /// <summary>
        /// Calls made while Running or Starting are ignored and keep the first file system and URL;
        /// a call made while Stopping throws.
        /// </summary>
        void PrivateStart(FileSystem fileSystem, string url)
        {
            lock (syncState)
            {
                
                switch (instanceState)
                {
                    case RunningState.Running:
                        break;
                    case RunningState.Starting:
                        break;
                    case RunningState.Stopping:
                        throw new InvalidOperationException("It is stopping, can't start it yet.");
                    case RunningState.NotRunning:
                        _fs = fileSystem;
                        _url = url;
                        instanceState = RunningState.Starting;
                        StartThread();
                        break;
                }
            }
        }
        void PrivateStop()
        {
            lock (syncState)
            {
                // Only a started logger stops; the loop's end sets NotRunning again.
                if (instanceState != RunningState.NotRunning)
                    instanceState = RunningState.Stopping;
            }
        }

        /// <summary>
        /// Each message gets a distinct increasing number through Interlocked, so names run
        /// runStamp.1, runStamp.2 and so on.
        /// </summary>
        void Log(string section, MessageType type, string msg)
        {
            if (instanceState == RunningState.Running)
            {
                var localFileNumber = System.Threading.Interlocked.Increment(ref fileNumber);

                // Braces are doubled for String.Format; only msg is URL-encoded, and FFFF drops
                // trailing zero digits of the fraction.
                var message = String.Format("{{ \"immutable\": \"{0}\", \"runStamp\": \"{1}\", \"time\":\"{2}\", \"section\":\"{3}\", \"type\": \"{4}\", \"msg\": \"{5}\" }}",
                            immutable,runStamp,
                            DateTime.Now.ToString("yyMMdd-HH:mm:ss.FFFF"),
                            section, type.ToString(), WebUtility.UrlEncode(msg));

                _fs.CreateFile("waavelog/logs/"+runStamp+"." + localFileNumber, message).ContinueWithNoResult().ConfigureAwait(false);
            }
        }

        public static void Start(FileSystem fileSystem, string logUrl)
        {
        }
        /// <summary>
        /// Only requests the stop; the loop acts on it at the start of its next pass.
        /// </summary>
        public static void Stop()
        {
            instance.PrivateStop();
        }

        public static void Verbose(string section, string msg)
        {
            instance.Log(section, MessageType.Verbose, msg);
        }

        public static void Info(string section, string msg)
        {
            instance.Log(section, MessageType.Info, msg);
        }

        public static void Error(string section, string msg)
        {
            instance.Log(section, MessageType.Error, msg);
        }

        public static void Critical(string section, string msg)
        {
            instance.Log(section, MessageType.Critical, msg);
        }

    }

    public class AlertDialogData
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The lowercase and other alternate names are aliases with the same values, so noInternet
    /// equals ConnectionError and Success equals NoError.
    /// </summary>
    public enum FailureReason
    {
        NoError,
        InternalError,
        ConnectionError,
        BadRequest,
        Unauthorized,
        NotFound,
        Timeout,
        Unknown,
        internalError = InternalError,
        connectionError = ConnectionError,
        noInternet = ConnectionError,
        timeout = Timeout,
        rideNotFound = NotFound,
        Success = NoError
    }
}
