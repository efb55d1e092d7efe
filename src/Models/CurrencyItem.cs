/*
 * Models a currency row whose typed Amount text is evaluated into a number, plus plain holders for
 * rate fetches, grouped search results and detected amounts. Assigning Amount stores the text,
 * runs EvaluateExpression to refresh NumericValue, then invokes AmountChanged so a listener can
 * read the new number. EvaluateExpression keeps _lastValidValue as a fallback, so half-typed or
 * unparseable input keeps the previous number instead of dropping to zero.
 */
using bosxixi.Toolkit14;
using System.Linq;

namespace WhisperUI.Models;

public class CurrencyRowItem : ViewModelBase
{
    private string _code;
    private string _name;
    private string _symbol;
    private string _country;
    private string _flagPath;
    private double _exchangeRate;
    private bool _isCrypto;
    private string _amount;
    private double _numericValue;   
    /// <summary>
    /// Last number parsed or computed; returned whenever the current text cannot be evaluated, and
    /// reset to 0 only by blank input.
    /// </summary>
    private double _lastValidValue; 
    private bool _isFrequentlyUsed;
    private bool _isSelected;
    
    public string Code
    {
        get { return _code; }
        set { Set(nameof(Code),ref _code, value); }
    }
    
    public string Name
    {
        get { return _name; }
        set { Set(nameof(Name),ref _name, value); }
    }
    
    public string Symbol
    {
        get { return _symbol; }
        set { Set(nameof(Symbol),ref _symbol, value); }
    }
    
    public string Country
    {
        get { return _country; }
        set { Set(nameof(Country),ref _country, value); }
    }
    
    public string FlagPath
    {
        get { return _flagPath; }
        set { Set(nameof(FlagPath) ,ref _flagPath, value); }
    }
    
    public double ExchangeRate
    {
        get { return _exchangeRate; }
        set { Set(nameof(ExchangeRate), ref _exchangeRate, value); }
    }
    
    public bool IsCrypto
    {
        get { return _isCrypto; }
        set { Set(nameof(IsCrypto), ref _isCrypto, value); }
    }
    
    public string Amount 
    { 
        get => _amount; 
        set 
        {
            Set("Amount", ref _amount, value);
            
            // 计算表达式
            _numericValue = EvaluateExpression(value);
            
            // Fires on every assignment, after _numericValue is updated, so handlers reading
            // NumericValue see the value for this text.
            AmountChanged?.Invoke(this);
        }
    }
    
    public double NumericValue => _numericValue;
    
    /// <summary>
    /// Strips commas and spaces, computes arithmetic through DataTable.Compute, parses plain
    /// numbers with double.TryParse, and otherwise returns _lastValidValue. Example: "1,200 + 300"
    /// becomes "1200+300", passes the character check, and Compute yields 1500, which is stored and
    /// returned.
    /// </summary>
    private double EvaluateExpression(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            _lastValidValue = 0;
            return 0;
        }
        
        try
        {
            string expression = input.Replace(",", "").Replace(" ", "").Trim();
            
            // A trailing operator or dot is treated as mid-entry, so "12+" keeps the previous
            // value.
            if (expression.EndsWith("+") || expression.EndsWith("-") || 
                expression.EndsWith("*") || expression.EndsWith("/") ||
                expression.EndsWith("."))
            {
                return _lastValidValue;
            }
            
            // A minus counts as an operator only after the first character, so "-5" goes to the
            // plain parse and yields -5, while "10-4" is computed as 6.
            if (expression.Contains("+") || expression.Contains("*") || 
                expression.Contains("/") || (expression.Contains("-") && expression.IndexOf('-') > 0))
            {
                // Compute is reached only when every character is a digit, operator, dot or
                // parenthesis; other text gets one plain parse attempt.
                if (!System.Text.RegularExpressions.Regex.IsMatch(expression, @"^[\d+\-*/.()]+$"))
                {
                    if (double.TryParse(expression, out double quickDouble))
                    {
                        _lastValidValue = quickDouble;
                        return quickDouble;
                    }
                    return _lastValidValue;
                }
                
                // A literal zero divisor returns the previous value without computing.
                if (System.Text.RegularExpressions.Regex.IsMatch(expression, @"/0+(\.0*)?(?![\d.])"))
                {
                    return _lastValidValue;
                }
                
                var table = new System.Data.DataTable();
                var result = table.Compute(expression, null);
                
                if (result != null && double.TryParse(result.ToString(), out double exprResult))
                {
                    _lastValidValue = exprResult;
                    return exprResult;
                }
            }
            
            if (double.TryParse(expression, out double directDouble))
            {
                _lastValidValue = directDouble;
                return directDouble;
            }
            
            return _lastValidValue;
        }
        catch
        {
            // On any exception the raw input is retried with only commas removed, then falls back
            // to the previous value.
            if (double.TryParse(input?.Replace(",", ""), out double lastResort))
            {
                _lastValidValue = lastResort;
                return lastResort;
            }
            return _lastValidValue;
        }
    }
    
    public bool IsFrequentlyUsed
    {
        get { return _isFrequentlyUsed; }
        set { Set(nameof(IsFrequentlyUsed), ref _isFrequentlyUsed, value); }
    }
    
    public bool IsSelected
    {
        get { return _isSelected; }
        set { Set(nameof(IsSelected), ref _isSelected, value); }
    }
    
    public Action<CurrencyRowItem> AmountChanged { get; set; }
    
    public string DisplayName => $"{Code} · {Name}";
    public string FullName => $"{Name} ({Country})";
    /// <summary>
    /// IsCrypto is checked first, so it overrides the XAU and XAG code check.
    /// </summary>
    public string Category
    {
        get
        {
            if (IsCrypto) return "Cryptocurrency";
            if (Code == "XAU" || Code == "XAG") return "Precious Metals";
            return "Fiat Currency";
        }
    }
    
    /// <summary>
    /// HasFlag and ShowSymbolFallback are always opposites, so exactly one of flag image or symbol
    /// applies.
    /// </summary>
    public bool HasFlag => !string.IsNullOrEmpty(FlagPath);
    
    public bool ShowSymbolFallback => string.IsNullOrEmpty(FlagPath);
}

/// <summary>
/// Result of a rate fetch; Rates starts empty rather than null.
/// </summary>
public class ExchangeRateInfo
{
    public DateTime LastUpdate { get; set; }
    public string DataSource { get; set; }
    public bool IsSuccessful { get; set; }
    public string ErrorMessage { get; set; }
    public Dictionary<string, double> Rates { get; set; } = new();
}

public class CurrencySearchResult
{
    public List<CurrencyRowItem> FrequentlyUsed { get; set; } = new();
    public List<CurrencyRowItem> FiatCurrencies { get; set; } = new();
    public List<CurrencyRowItem> Cryptocurrencies { get; set; } = new();
    public List<CurrencyRowItem> PreciousMetals { get; set; } = new();
}

public class CurrencyDetectionResult
{
    public string Amount { get; set; }
    public string Currency { get; set; }
    public string CurrencySymbol { get; set; }
    public double Confidence { get; set; }
    public string RawText { get; set; }
}

public class CurrencyItem : CurrencyRowItem
{
}
