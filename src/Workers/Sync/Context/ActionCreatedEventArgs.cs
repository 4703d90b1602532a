/*
 * Event data that carries the action editor created during sync; the editor is fixed at
 * construction and can only be read.
 */
#region Using Directives

using System;
using Quest.Schema.Common.Interfaces.Actions;

#endregion

namespace Quest.Schema.MSSQL.Sync.Workers.Sync.Context
{
	/// <summary>
	/// ActionCreated event arguments
	/// </summary>
	public class ActionCreatedEventArgs : EventArgs
	{
		readonly IActionEdit _editor;

		public ActionCreatedEventArgs(IActionEdit editor)
		{
			_editor = editor;
		}

		public IActionEdit Editor { get { return _editor; } }
	}
}
