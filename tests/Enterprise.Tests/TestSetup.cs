using Xunit;

// ServicePointManager, WebNet.Instance, Logger.IsDebug and the working folder are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
