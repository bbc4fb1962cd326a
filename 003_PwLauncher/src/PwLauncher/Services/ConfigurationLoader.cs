/*
 * Fetches the launcher configuration from a list of update mirrors, all queried at once, and
 * returns the first that answers. DownloadConfiguration runs everything on a pool thread. It
 * starts one download task per mirror, then waits on them with WhenAny and drops failures until
 * one yields a configuration. Failing tasks write their error into a variable shared by all of
 * them, which is rethrown when none succeed.
 */
using Newtonsoft.Json;
using PwLauncher.Exceptions;
using PwLauncher.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PwLauncher.Services
{
    public static class ConfigurationLoader
    {
        public static async Task<ServerConfiguration> DownloadConfiguration()
        {
            return await Task.Run(() =>
            {
                var updatesServers = new List<string>
                {
                    "https://updates.launcher.example",
                    "https://updates2.launcher.example",
                    "https://updates3.launcher.example"
                };

                // The name is resolved against the working directory. Each line of the file
                // becomes a mirror URL that replaces the built-in three, so an empty file leaves
                // none.
                if (File.Exists("update_servers.conf"))
                {
                    updatesServers = File.ReadAllLines("update_servers.conf").ToList();
                }

                ServerConfiguration config = null;
                Exception ex = null;

                List<Task<ServerConfiguration>> tasks = new List<Task<ServerConfiguration>>();
                foreach (var url in updatesServers)
                {
                    Task<ServerConfiguration> downloadRequest = Task.Run(() =>
                    {
                        try
                        {
                            string json = NetworkService.DownloadString($"{url}/launcher/configV2.json");
                            ServerConfiguration loaded = JsonConvert.DeserializeObject<ServerConfiguration>(json);
                            // Recorded so that later update URLs are built on the mirror that
                            // answered. A JSON body of null makes this line throw, which is
                            // reported as IncorrectResponseException.
                            loaded.UpdatesUrl = url;
                            return loaded;
                        }
                        catch (NetworkException e)
                        {
                            ex = e;
                        }
                        catch (Exception e)
                        {
                            ex = new IncorrectResponseException("An error was occured when getting launcher configuration", e);
                        }

                        throw ex;
                    });

                    tasks.Add(downloadRequest);
                }

                while (tasks.Any())
                {
                    var resultTask = Task.WhenAny(tasks).GetAwaiter().GetResult();
                    // Removing the finished task lets the loop end once every mirror has answered
                    // or failed.
                    tasks.Remove(resultTask);

                    if (resultTask.IsFaulted || resultTask.IsCanceled)
                    {
                        continue;
                    }

                    // The task has already completed, so this does not block.
                    var result = resultTask.GetAwaiter().GetResult();
                    if (result != null)
                    {
                        config = result;
                        break;
                    }
                }

                // Reached when no mirror returned a configuration. The error rethrown is an error
                // recorded by one of the failed requests, or a NetworkException when the list named
                // no mirror.
                if (config == null)
                {
                    throw ex ?? new NetworkException("No update server to ask");
                }

                return config;

                // The launcher blocks its main thread, which holds the Windows Forms
                // synchronization context, until this finishes: the result must not go back to it.
            }).ConfigureAwait(false);
        }
    }
}
