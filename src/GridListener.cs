/*
 * Accepts TCP connections for the run-scenario form on a background thread and hands each client
 * socket to the form's HandleGridClient on its own background thread. The constructor starts the
 * thread at once, beginning at port 5000, and Stop ends both the listener and the thread.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Rebex.Net;

internal class GridListener
{
    private FormRunScenario form;

    private string address;

    private TcpListener listener;

    private Thread renderThread;
    #region Initialization

    internal GridListener(FormRunScenario owner)
    {
        this.form = owner;
        this.address = owner.GetListenAddress();
        this.SetPort(5000);
        this.StartListenerThread();
    }

    private void StartListenerThread()
    {
        if (null == this.renderThread)
        {
            this.renderThread = new Thread(new ThreadStart(this.ListenLoop))
            {
                Name = "gridListener-serviceClient",
                IsBackground = true
            };

            this.renderThread.Start();
        }
    }

    private void ListenLoop()
    {
        // Any failure to start the listener moves to the next port and retries, so with 5000 and
        // 5001 taken it binds 5002; GetPort reflects the port being tried.
        while (true)
        {
            try
            {
                this.listener = new TcpListener(System.Net.IPAddress.Parse(this.address), this.GetPort());
                this.listener.Start();
                break;
            }
            catch
            {
                int num = this.GetPort();
                this.SetPort(num + 1);
            }
        }
        // Stop stops the listener, which makes a blocked AcceptSocket throw; the exception is
        // logged, and the null listener then ends the loop.
        while (!this.form.IsDisposed)
        {
            if (this.form.Disposing || null == this.listener)
            {
                break;
            }
            try
            {
                Socket client = this.listener.AcceptSocket();
                new Thread(new ParameterizedThreadStart(this.form.HandleGridClient))
                {
                    IsBackground = true
                }.Start(client);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
    }
    #endregion

    #region Access (Port)

    private int port;

    internal int GetPort()
    {
        return this.port;
    }

    private void SetPort(int value)
    {
        this.port = value;
    }

    #endregion

    #region Cleanups

    internal void Stop()
    {
        if (this.listener != null)
        {
            this.listener.Stop();
            this.listener = null;
        }
        if (this.renderThread != null && this.renderThread.IsAlive)
        {
            this.renderThread.Abort();
            this.renderThread = null;
        }
    }

    #endregion



}
