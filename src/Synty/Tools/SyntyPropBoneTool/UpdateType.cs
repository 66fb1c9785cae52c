/*
 * Lists the loop in which a prop animator updates, with Manual for updates driven from code.
 */
using System;

namespace Synty.Tools.SyntyPropBoneTool
{
    /// <summary>
    /// Update type for the Prop animator.
    /// </summary>
    [Serializable]
    public enum UpdateType
    {
        Update, FixedUpdate, LateUpdate, Manual
    }
}
