using System;
using System.Windows.Forms;

// Form of the program's own, written from its callers.
public class FormRenumber : Form
{
}
