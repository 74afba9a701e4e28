/*
 * Starts two Windows services in a fixed order and waits for each to reach Running. It polls the
 * status every 10 ms, up to 1000 polls per service, which is roughly ten seconds. The second
 * service is touched only after the first is running. The result is a failure flag rather than a
 * success flag.
 */
using System;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

namespace Lorvolin.Bus.Asx.FW.Common
{
    public static class RestartService
    {
        /// <summary>
        /// Returns false only when both services ended up Running; true means a wait timed out or
        /// an exception was thrown, for example because a service of that name is not installed.
        /// </summary>
        public static bool restart()
        {
            try
            {
                using (ServiceController autoDeleter = new ServiceController("AutoDeleter"))
                {
                    // A service that is already running or starting is not started again, since
                    // ServiceController.Start on such a service throws.
                    if (autoDeleter.Status != ServiceControllerStatus.Running && autoDeleter.Status != ServiceControllerStatus.StartPending)
                    {
                        autoDeleter.Start();
                    }
                    int waitCount = 0;
                    Boolean timedOut = false;
                    while (autoDeleter.Status != ServiceControllerStatus.Running)
                    {
                        Thread.Sleep(10);
                        // Refresh is required because ServiceController caches Status; without it
                        // the loop would never see the change.
                        autoDeleter.Refresh();
                        waitCount++;
                        if (waitCount == 1000)
                        {
                            timedOut = true;
                            break;
                        }
                    }
                    if (!timedOut)
                    {
                        using (ServiceController alarmReceiver = new ServiceController("LorvolinAlarmReceiver"))
                        {
                            if (alarmReceiver.Status != ServiceControllerStatus.Running && alarmReceiver.Status != ServiceControllerStatus.StartPending)
                            {
                                alarmReceiver.Start();
                            }
                            waitCount = 0;
                            while (alarmReceiver.Status != ServiceControllerStatus.Running)
                            {
                                Thread.Sleep(10);
                                alarmReceiver.Refresh();
                                waitCount++;
                                if (waitCount == 1000)
                                {
                                    timedOut = true;
                                    break;
                                }
                            }
                        }
                    }
                    return timedOut;
                }
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
