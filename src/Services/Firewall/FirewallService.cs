#pragma warning disable CA1416

using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using GameLauncher.Services.Platform;

namespace GameLauncher.Services.Firewall
{
    /// <summary>
    /// Windows Firewall service for detecting and fixing block rules on the current executable
    /// </summary>
    public static class FirewallService
    {
        /// <summary>
        /// Rule names take the form "GameLauncher - &lt;executable name without extension&gt;", so
        /// Launcher.exe gives "GameLauncher - Launcher".
        /// </summary>
        private const string RULE_NAME_PREFIX = "GameLauncher";
        private const string NETSH_PATH = "netsh";

        /// <summary>
        /// Check if there's a firewall block rule for the current executable
        /// </summary>
        public static async Task<bool> HasBlockRuleAsync()
        {
            // Packaged installs never create a GameLauncher firewall rule (FixBlockRuleAsync refuses to
            // run there), so there's nothing to detect - skip the per-start PowerShell rule lookup.
            if (PackagedAppInfo.IsPackaged)
            {
                return false;
            }

            try
            {
                // MainModule can be null; a missing path, or one no longer on disk, means there is
                // nothing to check, so no block is reported.
                var exePath = Process.GetCurrentProcess().MainModule?.FileName;
                if (string.IsNullOrEmpty(exePath) || !File.Exists(exePath))
                {
                    return false;
                }

                var exeFileName = Path.GetFileNameWithoutExtension(exePath);
                var ruleName = $"{RULE_NAME_PREFIX} - {exeFileName}";

                // Check explicit app-named rules via PowerShell Get-NetFirewallRule.
                var outbound = await CheckRuleWithPowerShell(ruleName, "out");
                // Only the outbound direction is looked up by name; a named rule whose action is
                // not Block does not count.
                if (outbound.exists && string.Equals(outbound.action, "Block", StringComparison.OrdinalIgnoreCase))
                {
                    Console.WriteLine($"[FIREWALL] Block rule detected: '{ruleName}' (outbound)");
                    return true;
                }

                // Second search, independent of rule name: it matches any enabled outbound Block
                // rule that targets this exact executable path.
                if (await CheckProgramBlockedWithPowerShell(exePath))
                {
                    Console.WriteLine($"[FIREWALL] Block rule detected for program: '{exePath}'");
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any failure in either query is reported as no block rule.
                Console.WriteLine($"[FIREWALL] Error checking for block rules: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Attempt to fix the block rule by adding allow rules for the current executable.
        /// Returns true on success, false when the fix failed or the UAC prompt was cancelled.
        /// </summary>
        public static async Task<bool> FixBlockRuleAsync()
        {
            // A Store package runs off a per-install WindowsApps path, so the elevated fix is skipped.
            if (PackagedAppInfo.IsPackaged)
            {
                Console.WriteLine("[FIREWALL] Running from a Store package, skipping the elevated firewall fix");
                return false;
            }

            // Declared outside the try so the finally block can delete the script however the
            // method exits.
            string? scriptPath = null;
            try
            {
            var exePath = Process.GetCurrentProcess().MainModule?.FileName;
            if (string.IsNullOrEmpty(exePath) || !File.Exists(exePath))
            {
                return false;
            }

            var exeFileName = Path.GetFileNameWithoutExtension(exePath);
            var ruleName = $"{RULE_NAME_PREFIX} - {exeFileName}";

            // Write the firewall script to a .ps1 file to avoid command line escaping issues.
            scriptPath = Path.Combine(Path.GetTempPath(), $"glc-fw-fix-{Guid.NewGuid():N}.ps1");
            var exePathEscaped = exePath.Replace("'", "''");  // PowerShell single-quote escape
            var ruleNameEscaped = ruleName.Replace("'", "''");

            // Both values land inside single-quoted PowerShell strings, where doubling the quote
            // is the only escape needed: a folder named Kid's Games becomes Kid''s Games. The
            // script deletes enabled Block rules in any direction whose program filter, after
            // expanding environment variables, equals the path, then adds inbound and outbound
            // allow rules through netsh.
            var scriptLines = new[]
            {
                $"$exePath = '{exePathEscaped}'",
                $"$ruleName = '{ruleNameEscaped}'",
                "",
                "# Remove ALL block rules targeting this program path (regardless of rule name)",
                "$allRules = Get-NetFirewallRule -ErrorAction SilentlyContinue | Where-Object { $_.Action -eq 'Block' -and $_.Enabled -eq 'True' }",
                "foreach ($rule in $allRules) {",
                "    $appFilter = $rule | Get-NetFirewallApplicationFilter -ErrorAction SilentlyContinue",
                "    if ($appFilter -and [Environment]::ExpandEnvironmentVariables($appFilter.Program) -eq $exePath) {",
                "        Write-Host \"Removing block rule: $($rule.DisplayName) ($($rule.Direction))\"",
                "        Remove-NetFirewallRule -Name $rule.Name -ErrorAction SilentlyContinue",
                "    }",
                "}",
                "",
                "# Add allow rules for both directions",
                "& netsh advfirewall firewall add rule name=\"$ruleName\" dir=out action=allow program=\"$exePath\" enable=yes",
                "& netsh advfirewall firewall add rule name=\"$ruleName\" dir=in action=allow program=\"$exePath\" enable=yes"
            };

            // The script is written in full before launch, because the elevated process only
            // receives the file's path.
            var scriptContent = string.Join(Environment.NewLine, scriptLines);
            await File.WriteAllTextAsync(scriptPath, scriptContent);

            // UseShellExecute = true is REQUIRED for the UAC runas elevation.
            var startInfo = new ProcessStartInfo
            {
                FileName = "powershell",
                Arguments = $"-NoProfile -NonInteractive -ExecutionPolicy Bypass -File \"{scriptPath}\"",
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden
            };

            // The runas verb raises the UAC prompt, and a decline arrives as the Win32Exception
            // caught below. With UseShellExecute true, output cannot be redirected, so the exit
            // code is the only result seen here.
            using (var process = Process.Start(startInfo))
            {
                // Process.Start can return null when no new process was started.
                if (process == null)
                {
                    Console.WriteLine("[FIREWALL] Failed to start elevated PowerShell process");
                    return false;
                }

                // No timeout: the method waits for as long as the elevated script runs.
                await process.WaitForExitAsync();

                // Only exit code 0 counts as success; any other code is logged and returned as
                // false.
                bool success = process.ExitCode == 0;
                Console.WriteLine(success
                    ? "[FIREWALL] Block rules removed and allow rules added successfully"
                    : $"[FIREWALL] Firewall fix exited with code {process.ExitCode}");

                return success;
            }
        }
        catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
        {
            // ERROR_CANCELLED = user declined the UAC prompt.
            Console.WriteLine("[FIREWALL] User cancelled the UAC prompt");
            return false;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[FIREWALL] Error fixing firewall rules: {ex.Message}");
            return false;
        }
        finally
        {
            // Always dispose the transient script file, even when elevation was cancelled or failed.
            if (scriptPath != null)
            {
                // Delete errors are swallowed so that cleanup cannot replace the method's return
                // value with an exception.
                try { File.Delete(scriptPath); } catch { }
            }
        }
    }

        /// <summary>
        /// Open Windows Firewall configuration to allow manual intervention
        /// </summary>
        public static void OpenFirewallSettings()
        {
            try
            {
                // wf.msc is a console snap-in, not an executable, so it has to be opened through
                // the shell; the started process is not tracked.
                var startInfo = new ProcessStartInfo
                {
                    FileName = "wf.msc",
                    UseShellExecute = true
                };
                
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[FIREWALL] Error opening firewall settings: {ex.Message}");
            }
        }

        /// <summary>
        /// Check if a rule exists using PowerShell Get-NetFirewallRule
        /// </summary>
        private static async Task<(bool exists, string? action)> CheckRuleWithPowerShell(string ruleName, string direction)
        {
            try
            {
                // Any value other than "in" is treated as Outbound.
                var directionFilter = direction == "in" ? "Inbound" : "Outbound";
                var ruleNameEscaped = ruleName.Replace("'", "''");
                // Doubled braces in the interpolated string produce literal PowerShell braces. The
                // script prints "EXISTS:" followed by the first matching rule's Action, or
                // "NOTFOUND".
                var command = $"$r = Get-NetFirewallRule -DisplayName '{ruleNameEscaped}' -ErrorAction SilentlyContinue | Where-Object {{ $_.Direction -eq '{directionFilter}' }} | Select-Object -First 1; if ($r) {{ 'EXISTS:' + $r.Action }} else {{ 'NOTFOUND' }}";

                var startInfo = new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments = $"-NoProfile -NonInteractive -Command \"{command}\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using var process = Process.Start(startInfo);
                if (process == null) return (false, null);

                // Standard output is read to the end before waiting, so a full output pipe cannot
                // stall the child while this method waits for exit.
                var output = await process.StandardOutput.ReadToEndAsync();
                output = output.Trim();

                // The exit wait is capped at 15 seconds; on timeout the process is killed,
                // ignoring any kill error, and the rule is reported as not found.
                using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(15));
                try { await process.WaitForExitAsync(cts.Token); }
                catch (OperationCanceledException) { try { process.Kill(); } catch { } return (false, null); }
                // A nonzero exit counts as no rule, whatever text was printed.
                if (process.ExitCode != 0) return (false, null);

                if (output.StartsWith("EXISTS:", StringComparison.OrdinalIgnoreCase))
                {
                    var action = output.Substring("EXISTS:".Length).Trim();
                    // A numeric Action is mapped by the code as 2 to Allow and 4 to Block; any
                    // other text is passed through unchanged, and HasBlockRuleAsync then compares
                    // it to Block ignoring case.
                    if (action == "2") action = "Allow";
                    if (action == "4") action = "Block";
                    return (true, action);
                }

                return (false, null);
            }
            catch (Exception ex)
            {
                // Any exception is logged along with the direction and reported as no rule.
                Console.WriteLine($"[FIREWALL] PowerShell check failed ({direction}): {ex.Message}");
                return (false, null);
            }
        }

        /// <summary>
        /// Check if the program is blocked using Get-NetFirewallApplicationFilter
        /// </summary>
        private static async Task<bool> CheckProgramBlockedWithPowerShell(string exePath)
        {
            try
            {
                var escapedPath = exePath.Replace("'", "''");
                // Selects enabled outbound Block rules, then keeps those whose application filter
                // program, after expanding environment variables such as %ProgramFiles%, equals
                // the executable path; PowerShell's -eq compares strings ignoring case. The script
                // prints BLOCKED or OK.
                var command = $"$rules = Get-NetFirewallRule -ErrorAction SilentlyContinue | Where-Object {{ $_.Direction -eq 'Outbound' -and $_.Action -eq 'Block' -and $_.Enabled -eq 'True' }}; $appFilter = $rules | Get-NetFirewallApplicationFilter -ErrorAction SilentlyContinue | Where-Object {{ [Environment]::ExpandEnvironmentVariables($_.Program) -eq '{escapedPath}' }}; if ($appFilter) {{ 'BLOCKED' }} else {{ 'OK' }}";

                var startInfo = new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments = $"-NoProfile -NonInteractive -Command \"{command}\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using var process = Process.Start(startInfo);
                if (process == null) return false;

                var output = await process.StandardOutput.ReadToEndAsync();
                output = output.Trim();

                // The wait is capped at 20 seconds, and a timeout kills the process and reports
                // not blocked. Unlike the name lookup, the exit code is never checked; only the
                // printed text decides.
                using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(20));
                try { await process.WaitForExitAsync(cts.Token); }
                catch (OperationCanceledException) { try { process.Kill(); } catch { } return false; }
                // Only output that begins with BLOCKED counts; empty output, OK or error text all
                // return false.
                return output.StartsWith("BLOCKED", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[FIREWALL] Program block check failed: {ex.Message}");
                return false;
            }
        }
    }
}
