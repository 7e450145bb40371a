using System;

namespace Jam.IO
{
    /// <summary>
    /// The rest of Paths: the product folder of BrineFen.CoreObject's product.
    /// </summary>
    public static partial class Paths
    {
        /// <summary>
        /// &lt;pFolder&gt;\Cysaren\&lt;BrineFen.CoreObject.Product&gt;.
        /// </summary>
        public static string GetProductPath(Environment.SpecialFolder pFolder)
        {
            return GetProductPath(pFolder, BrineFen.CoreObject.Product);
        }
    }
}
