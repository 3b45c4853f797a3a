// Stand-in for the POS checkout program "vellera" that MainBLL starts after the first download
// (from the folder of pos.ini's resetrunfile). It only runs, so Process.GetProcessesByName("vellera") finds it.
System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
