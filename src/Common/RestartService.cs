using System;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;

namespace Lorvolin.Bus.Asx.FW.Common
{
    public static class RestartService
    {
        public static bool restart()
        {
            try
            {
                using (ServiceController s = new ServiceController("AutoDeleter"))
                {
                    if (s.Status != ServiceControllerStatus.Running && s.Status != ServiceControllerStatus.StartPending)
                    {
                        s.Start();
                    }
                    int i = 0;
                    Boolean f = false;
                    while (s.Status != ServiceControllerStatus.Running)
                    {
                        Thread.Sleep(10);
                        s.Refresh();
                        i++;
                        if (i == 1000)
                        {
                            f = true;
                            break;
                        }
                    }
                    if (!f)
                    {
                        using (ServiceController AR = new ServiceController("LorvolinAlarmReceiver"))
                        {
                            if (AR.Status != ServiceControllerStatus.Running && AR.Status != ServiceControllerStatus.StartPending)
                            {
                                AR.Start();
                            }
                            i = 0;
                            while (AR.Status != ServiceControllerStatus.Running)
                            {
                                Thread.Sleep(10);
                                AR.Refresh();
                                i++;
                                if (i == 1000)
                                {
                                    f = true;
                                    break;
                                }
                            }
                        }
                    }
                    return f;
                }
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
