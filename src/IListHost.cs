/*
 * Exposes list and host controls; DockList and HostList take panel callbacks.
 */
using System;
using System.Windows.Forms;

public interface IListHost
{
	Control List { get; set; }

	Control Host { get; set; }

	void DockList(Action hidePanel, int width);

	void HostList(Action showPanel);

	void ShowMenu();
}
