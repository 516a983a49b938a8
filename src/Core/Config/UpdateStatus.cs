using Newtonsoft.Json.Linq;

namespace Snitch.Core.Config;

public class UpdateStatus
{
    public bool Restored { get; set; }
    public bool FailUpdate { get; set; }

    public void Save()
    {
        // Plain JSON into the Config folder. That folder is not created here, so it must already
        // exist.
        var json = JObject.FromObject(this).ToString();
        File.WriteAllText(AppPath.UpdateStatusFilePath, json);
    }
}
