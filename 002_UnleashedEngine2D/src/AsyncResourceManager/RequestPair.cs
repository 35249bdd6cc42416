using System;

namespace AsyncResourceManager
{
    /// <summary>
    /// Auxiliary class for RequestPair
    /// </summary>
    public class RequestPair
    {
		/// <summary>
		/// Name is the lookup key in a group, Path the content path and Type the Load&lt;T&gt;
		/// argument.
		/// </summary>
		public String Name;
        public String Path;
        public Type Type;

        /// <summary>
        /// Empty Constructor for XML serialization
        /// </summary>
        public RequestPair(){}

        /// <summary>
        /// Constructor with fields initialization
        /// </summary>
        public RequestPair(string name, string path, Type type)
        {
            Name = name;
            Path = path;
            Type = type;
        }
    }
}
