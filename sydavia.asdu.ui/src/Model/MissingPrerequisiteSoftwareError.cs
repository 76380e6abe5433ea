using System;

namespace sydavia.asdu.ui.Model
{
    /// <summary>
    /// MissingPrerequisiteSoftwareError exception, thrown when
    /// trying to install a component group where no components exist
    /// on the system and the component group doesn't allow for
    /// blindly installing components.
    /// </summary>
    [Serializable]
    public class MissingPrerequisiteSoftwareError : Exception
    {
    }
}
