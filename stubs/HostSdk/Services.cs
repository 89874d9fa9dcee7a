// Stand-in for the host platform's SDK: worker threads, the log and resource texts.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Kingdee.BOS.KDThread
{
    /// <summary>
    /// 后台任务的结果
    /// </summary>
    public class AsynResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// 后台任务
    /// </summary>
    public static class MainWorker
    {
        private static readonly List<Task> queued = new List<Task>();

        /// <summary>
        /// Runs the action on a worker thread, then the callback with its result.
        /// </summary>
        public static void QuequeTask(Context ctx, Action action, Action<AsynResult> callback)
        {
            Task task = Task.Run(() =>
            {
                AsynResult result = new AsynResult();
                try
                {
                    action();
                    result.Success = true;
                }
                catch (Exception ex)
                {
                    result.Exception = ex;
                    result.Message = ex.Message;
                }
                callback(result);
            });
            lock (queued)
            {
                queued.Add(task);
            }
        }

        /// <summary>
        /// Waits for the queued tasks; the form host's timer calls it before its next tick.
        /// </summary>
        public static void WaitQueued()
        {
            Task[] tasks;
            lock (queued)
            {
                tasks = queued.ToArray();
                queued.Clear();
            }
            Task.WaitAll(tasks);
        }
    }
}

namespace Kingdee.BOS.Log
{
    /// <summary>
    /// 日志，写到标准错误
    /// </summary>
    public static class Logger
    {
        public static void Error(string subSystem, string message, Exception ex)
        {
            Console.Error.WriteLine("[" + subSystem + "] ERROR " + message + ": " + ex);
        }

        public static void Info(string subSystem, string message)
        {
            Console.Error.WriteLine("[" + subSystem + "] INFO " + message);
        }
    }
}

namespace Kingdee.BOS.Resource
{
    /// <summary>
    /// 子系统
    /// </summary>
    public enum SubSystemType
    {
        SCM
    }

    /// <summary>
    /// 资源文本，只有一种语言，原文即译文
    /// </summary>
    public static class ResManager
    {
        public static string LoadKDString(string text, string resourceId, SubSystemType subSystem)
        {
            return text;
        }
    }
}
