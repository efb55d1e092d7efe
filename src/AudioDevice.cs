namespace WhisperUI;

/// <summary>A sound input or output device.</summary>
public class AudioDevice
{
    public string Id { get; set; }
    public string Name { get; set; }
}

/// <summary>Data of a runtime configuration file, e.g. deviceicons.json: its regex rules.</summary>
public record MData<T>(T regex);

/// <summary>One rule: the pattern and the name of the icon it picks.</summary>
public record D<T1, T2>(T1 pattern, T2 icon);

/// <summary>What the program knows of the device it runs as.</summary>
public class DeviceInfoProvider : IDeviceInfoProvider
{
    public string PackageName => AppInfo.PackageFamilyName;
}
