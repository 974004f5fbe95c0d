/*
 * Holds a ServiceEndpoint, builds, and populates a MultiSelectTreeView with an Action<TreeNode>
 * callback.
 */
using System;
using System.Windows.Forms;

internal interface ITreeBuilder
{
	ServiceEndpoint GetEndpoint();

	void SetEndpoint(ServiceEndpoint endpoint);

	bool IsEmpty();

	void Build();

	void Populate(MultiSelectTreeView tree, Action<TreeNode> onNode);

	void AddNamed(INamed item);
}
