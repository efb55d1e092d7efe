/*
 * Bindable row for one time format (name, formatted value, description, primary flag), with
 * DisplayText joining them as "Name: Value".
 */
using bosxixi.Toolkit14;

namespace WhisperUI.Models;

public class TimeFormatItem : ViewModelBase
{
    private string _formatName;
    private string _formatValue;
    private string _description;
    private bool _isPrimary;
    
    public string FormatName
    {   
        get => _formatName; 
        set => Set(nameof(FormatName), ref _formatName, value);
    }
    
    public string FormatValue 
    { 
        get => _formatValue; 
        set => Set(nameof(FormatValue), ref _formatValue, value);
    }
    
    public string Description 
    { 
        get => _description; 
        set => Set(nameof(Description), ref _description, value);
    }
    
    public bool IsPrimary 
    { 
        get => _isPrimary; 
        set => Set(nameof(IsPrimary), ref _isPrimary, value);
    }
    
    /// <summary>
    /// Nothing in this class invokes this; its owner must call it to request a copy.
    /// </summary>
    public Action<TimeFormatItem> CopyRequested { get; set; }
    public string DisplayText => $"{FormatName}: {FormatValue}";
}
