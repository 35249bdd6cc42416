/*
 * Turns a list of load entries for one resource group into an array of RequestPair objects, each
 * holding a name, a content path and a type. String entries are a name and a path joined by a
 * vertical bar. Each string constructor splits the entries, rejects any malformed one, and pairs
 * it either with one shared type or with the type at the same index. ResourceGroup.LoadSilent
 * later reads Requests and loads each path under its name.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Content;

namespace AsyncResourceManager
{
    /// <summary>
    /// Immutable Request class that represent a load request to a single group
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Built once by a constructor and returned as is by Requests; the order matches the input
        /// entries.
        /// </summary>
        private RequestPair[] mRequests;
        /// <summary>
        /// Get only property that answer the request made to a group
        /// </summary>
        public RequestPair[] Requests { get { return mRequests;} }

        /// <summary>
        /// Types are matched by index, so types must have at least as many elements as request, or
        /// types[i] throws an out-of-range exception.
        /// </summary>
        public Request(string[] request, Type[] types)
        {
            this.mRequests = new RequestPair[request.Length];
            for (int i = 0; i < request.Length; i++)
            {
                string reqPair = request[i];
                // An entry must split into exactly two parts. For example, "hero|Sprites/hero"
                // gives Name "hero" and Path "Sprites/hero", while "a|b|c" (three parts) or ""
                // (one part) throws.
                string[] strPair = reqPair.Split('|');
                if(strPair.Length != 2)
                {
                    throw new ArgumentException("Request do not come in right form", "request");
                }
                // The exception leaves no Request behind, so a bad entry anywhere rejects the
                // whole list.
                mRequests[i]= new RequestPair{Name = strPair[0], Path = strPair[1], Type = types[i]};
            }
        }
        /// <summary>
        /// All entries share the single given type, which suits a group of resources of one kind.
        /// </summary>
        public Request(string[] request, Type type)
        {
            this.mRequests = new RequestPair[request.Length];
            for (int i = 0; i < request.Length; i++)
            {
                string reqPair = request[i];
                string[] strPair = reqPair.Split('|');
                if(strPair.Length != 2)
                {
                    throw new ArgumentException("Request do not come in right form", "request");
                }
                mRequests[i]= new RequestPair{Name = strPair[0], Path = strPair[1], Type = type};
            }
        }
        public Request(List<string> request, Type type)
        {
            this.mRequests = new RequestPair[request.Count];
            for (int i = 0; i < request.Count; i++)
            {
                string reqPair = request[i];
                string[] strPair = reqPair.Split('|');
                if(strPair.Length != 2)
                {
                    throw new ArgumentException("Request do not come in right form", "request");
                }
                mRequests[i]= new RequestPair{Name = strPair[0], Path = strPair[1], Type = type};
            }
        }

        /// <summary>
        /// The list counterpart of the array constructor: the type for entry i is types[i], so the
        /// lists must line up.
        /// </summary>
        public Request(List<string> request, List<Type> types)
        {
            this.mRequests = new RequestPair[request.Count];
            for (int i = 0; i < request.Count; i++)
            {
                string reqPair = request[i];
                string[] strPair = reqPair.Split('|');
                if(strPair.Length != 2)
                {
                    throw new ArgumentException("Request do not come in right form", "request");
                }
                mRequests[i]= new RequestPair{Name = strPair[0], Path = strPair[1], Type = types[i]};
            }
        }

        /// <summary>
        /// Takes ready-made pairs with no string parsing or validation. ToArray copies the list
        /// itself but not the RequestPair objects, so callers still hold references to them.
        /// </summary>
        public Request(List<RequestPair> requestPairs)
        {   
            mRequests = requestPairs.ToArray();
        }
    }
}
