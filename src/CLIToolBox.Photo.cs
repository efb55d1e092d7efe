using System.Text;
using CliWrap;

namespace WhisperUI;

public static partial class CLIToolBox
{
    /// <summary>
    /// Runs the executable with the arguments and hands each line it writes (output and error) to
    /// the callback. Cancelling the token stops the tool. Gives whether it ended with exit code 0
    /// and, when it did not, its error output (or why it was stopped).
    /// </summary>
    public static async Task<(bool success, string error)> ExecuteCLIAsync(string[] args, string executable, Action<string>? lineCallback, CancellationToken cancellationToken, string? workingDirectory)
    {
        var errors = new StringBuilder();
        try
        {
            var command = Cli.Wrap(executable)
                .WithArguments(args)
                .WithStandardOutputPipe(PipeTarget.ToDelegate(line => lineCallback?.Invoke(line)))
                .WithStandardErrorPipe(PipeTarget.ToDelegate(line => { errors.AppendLine(line); lineCallback?.Invoke(line); }))
                .WithValidation(CommandResultValidation.None);
            if (workingDirectory != null) command = command.WithWorkingDirectory(workingDirectory);

            var result = await command.ExecuteAsync(cancellationToken);
            return result.ExitCode == 0 ? (true, string.Empty) : (false, errors.ToString());
        }
        catch (OperationCanceledException ex)
        {
            return (false, ex.Message);
        }
        catch (Exception ex)
        {
            return (false, ex.Message);
        }
    }
}
