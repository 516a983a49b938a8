// Stand-in for Windows performance counters (System.Diagnostics.PerformanceCounter works on Windows
// only): NextValue hands back the value held for the counter of the instance in
// $SNITCH_HOST_DIR/perf/<category>.json, an object of instances, each an object of counter values.
using Newtonsoft.Json.Linq;
using Stubs;

namespace System.Diagnostics
{
    public class PerformanceCounter
    {
        private readonly string _categoryName;
        private readonly string _counterName;
        private readonly string _instanceName;

        public PerformanceCounter(string categoryName, string counterName, string instanceName)
        {
            _categoryName = categoryName;
            _counterName = counterName;
            _instanceName = instanceName;
        }

        public float NextValue()
        {
            var file = HostState.PathOf("perf", _categoryName + ".json");
            if (!File.Exists(file))
            {
                throw new InvalidOperationException("Category does not exist: " + _categoryName);
            }
            var value = JObject.Parse(File.ReadAllText(file))[_instanceName]?[_counterName]
                ?? throw new InvalidOperationException("Instance '" + _instanceName + "' has no counter '" + _counterName + "' in the category " + _categoryName);
            return value.Value<float>();
        }
    }
}
