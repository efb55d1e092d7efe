using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("WhisperUI.Tests")]
