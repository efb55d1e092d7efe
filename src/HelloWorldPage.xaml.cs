/*
 * A WinUI page that loads its XAML, then fills two text blocks with the package family name and
 * the IsAIFFmpegApp flag, logging each step to the console.
 */
using Microsoft.UI.Xaml.Controls;
using System;

namespace WhisperUI
{
    public sealed partial class HelloWorldPage : Page
    {
        public HelloWorldPage()
        {
            Console.WriteLine(">>> HelloWorldPage: Constructor START");
            try
            {
                // Must run first, because it creates the named elements that the next lines assign
                // to.
                this.InitializeComponent();
                Console.WriteLine(">>> HelloWorldPage: InitializeComponent DONE");

                // 테스트용 데이터 바인딩
                PackageInfoText.Text = $"ID: {AppInfo.PackageFamilyName}";
                IsFFmpegAppText.Text = $"IsAIFFmpegApp: {AppGlobalSettings.IsAIFFmpegApp}";
                
                Console.WriteLine($">>> HelloWorldPage: PackageFamilyName = {AppInfo.PackageFamilyName}");
                Console.WriteLine($">>> HelloWorldPage: IsAIFFmpegApp = {AppGlobalSettings.IsAIFFmpegApp}");
            }
            catch (Exception ex)
            {
                // Failures are only logged, so construction still completes.
                Console.WriteLine($">>> HelloWorldPage: EXCEPTION: {ex}");
            }
            Console.WriteLine(">>> HelloWorldPage: Constructor END");
        }
    }
}
