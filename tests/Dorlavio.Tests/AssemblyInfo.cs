// Upgrade keeps static state and the CAN stand-ins keep one port each, so no two tests run at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
