using System.Collections.Generic;
using System.Linq;

using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Torrimex.Obdatra.AlarmManagement.Tests.ShutdownLastOrderer", "AlarmManagement.Tests")]

namespace Torrimex.Obdatra.AlarmManagement.Tests
{
    /// <summary>
    /// The alarm manager cannot start again after Shutdown, so the Shutdown collection runs last.
    /// </summary>
    public class ShutdownLastOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(collection => collection.DisplayName == "Shutdown");
        }
    }
}
