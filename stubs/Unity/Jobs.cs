// Stand-in for the Unity.Jobs and Unity.Burst packages: jobs run on .NET worker threads, not compiled
// by Burst.
using System;
using System.Threading.Tasks;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public class BurstCompileAttribute : Attribute { }
}

namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }

    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public struct JobHandle
    {
        internal Task m_Task;

        /// <summary>
        /// Waits for the job's worker threads; a default handle has nothing to wait for.
        /// </summary>
        public void Complete()
        {
            m_Task?.GetAwaiter().GetResult();
        }
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData) where T : struct, IJob
        {
            return new JobHandle { m_Task = Task.Run(() => jobData.Execute()) };
        }
    }

    public static class IJobParallelForExtensions
    {
        /// <summary>
        /// Splits the indices into batches run in parallel on worker threads.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount) where T : struct, IJobParallelFor
        {
            int batchCount = Math.Max(1, innerloopBatchCount);
            int batches = (arrayLength + batchCount - 1) / batchCount;
            var task = Task.Run(() => Parallel.For(0, batches, batch =>
            {
                int end = Math.Min(arrayLength, (batch + 1) * batchCount);
                for (int i = batch * batchCount; i < end; i++)
                {
                    jobData.Execute(i);
                }
            }));
            return new JobHandle { m_Task = task };
        }

        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++)
            {
                jobData.Execute(i);
            }
        }
    }
}
