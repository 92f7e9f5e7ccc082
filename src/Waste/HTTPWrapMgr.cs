/*
 * A lazily created singleton queues HTTP requests and runs them one at a time in a coroutine
 * started on GameApp. CreateHTTPRequest fills a pooled bundle, gives it a rising handle and
 * appends it. HTTPRoutine sends the head bundle, calls funcBegin, waits for the request, then
 * calls funcFinish, disposes the request and returns the bundle to a pool of at most five.
 * StopHTTPRequest drops a queued bundle only if its request was never built. Destroy disposes
 * every queued request and nulls the instance, which ends the coroutine tied to it; requests
 * queued before Create wait until Create starts the coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;

namespace Waste
{
    /// <summary>
    /// http异步请求
    /// </summary>
    public class HTTPWrapMgr
    {
        /// <summary>
        /// Built on demand by Get and nulled by Destroy, so a later call builds a new manager.
        /// </summary>
        private static HTTPWrapMgr instance;

        protected bool mIsStop;
        protected LinkedList<HTTPBundle> mRequestHTTP;
        protected HTTPBundlePool mBundlePool;
        /// <summary>
        /// Next handle to hand out; handles go 0, 1, 2 and so on for each manager.
        /// </summary>
        protected int m_handle;

        protected HTTPWrapMgr()
        {
            this.mIsStop = false;
            this.mRequestHTTP = new LinkedList<HTTPBundle>();
            this.mBundlePool = new HTTPBundlePool();
            this.m_handle = 0;
        }

        protected static HTTPWrapMgr Get()
        {
            if (instance == null)
            {
                instance = new HTTPWrapMgr();
            }
            return instance;
        }

        protected void OnStopHTTPRequest(int handle)
        {
            // Searches from the tail and removes only the first matching bundle whose request
            // hasn't been built, so the request already sent at the head can't be stopped this
            // way.
            LinkedListNode<HTTPBundle> node = this.mRequestHTTP.Last;
            while (node != null)
            {
                if (node.Value.handle == handle && !node.Value.isCreate)
                {
                    this.mRequestHTTP.Remove(node);
                    break;
                }
                node = node.Previous;
            }
        }

        protected int OnCreateHTTPRequest(string u, byte[] post, object data, OnHTTPFunc funcBegin, OnHTTPFunc funcFinish)
        {
            HTTPBundle bundle = this.mBundlePool.Get();
            bundle.fileUri = u;
            bundle.post = post;
            // Post-increment, so the first request gets handle 0.
            bundle.handle = this.m_handle++;
            bundle.funcBegin = funcBegin;
            bundle.funcFinish = funcFinish;
            bundle.refData = data;
            this.mRequestHTTP.AddLast(bundle);
            return bundle.handle;
        }

        /// <summary>
        /// Runs one request at a time in queue order, then checks the queue again on the next
        /// frame. The loop ends once the manager that started it is destroyed.
        /// </summary>
        public static IEnumerator HTTPRoutine()
        {
            // Captures the manager this loop serves; the identity checks end the loop once Destroy
            // or a new manager replaces it.
            HTTPWrapMgr self = instance;
            while (true)
            {
                if (instance != self)
                    break;
                LinkedList<HTTPBundle> request = instance.mRequestHTTP;
                if (request != null && request.Count > 0)
                {
                    LinkedListNode<HTTPBundle> node = request.First;
                    HTTPBundle httpRequest = node.Value;
                    // CreateHTTP sends the request, and Preprocess runs afterward so funcBegin
                    // receives the built request.
                    BestHTTP.HTTPRequest http = httpRequest.CreateHTTP();
                    httpRequest.Preprocess();
                    // BestHTTP lets a coroutine yield a request so it resumes after the request
                    // finishes.
                    yield return http;
                    // Destroy may have run during the wait, disposing the request and clearing the
                    // queue, so the loop stops before touching them.
                    if (instance != self)
                        break;
                    if (http == null)
                        httpRequest.OnFailed();
                    // The node being processed is always First, so it is removed before its
                    // callbacks run.
                    request.RemoveFirst();
                    httpRequest.Postprocess();
                    // Postprocess has already disposed the request; Put discards the bundle if
                    // five are already pooled.
                    instance.mBundlePool.Put(httpRequest);
                }
                // At most one request is handled per frame, and an empty queue is checked again
                // next frame.
                yield return null;
            }
        }

        protected void StartDaemon()
        {
            GameApp ga = GameApp.mInstance;
            ga.StartCoroutine(HTTPRoutine());
        }

        protected void OnDestroy()
        {
            // Idle bundles are dropped, then every queued request is disposed from the tail before
            // the list is cleared.
            this.mBundlePool.Clear();
            if (this.mRequestHTTP.Count > 0)
            {
                LinkedListNode<HTTPBundle> node = this.mRequestHTTP.Last;
                while (node != null)
                {
                    HTTPBundle http = node.Value;
                    if (http != null)
                    {
                        http.Dispose();
                    }
                    node = node.Previous;
                }
                this.mRequestHTTP.Clear();
            }
        }

        protected class HTTPBundle
        {
            public string fileUri;
            public byte[] post;
            protected BestHTTP.HTTPRequest http;

            public OnHTTPFunc funcBegin;
            public OnHTTPFunc funcFinish;
            public int handle;
            public object refData;

            /// <summary>
            /// True once CreateHTTP has built a request; Dispose, OnFailed and OnPut make it false
            /// again.
            /// </summary>
            public bool isCreate { get { return null != this.http; } }

            public BestHTTP.HTTPRequest CreateHTTP()
            {
                // Returning the existing request keeps it from being sent a second time.
                if (this.isCreate)
                    return this.http;
                // A non-null body makes a POST with that raw data; otherwise BestHTTP's default
                // method, GET, is used.
                if (this.post != null)
                {
                    this.http = new BestHTTP.HTTPRequest(new System.Uri(this.fileUri), HTTPMethods.Post, new OnRequestFinishedDelegate(OnHTTPRequestFinished));
                    this.http.RawData = this.post;
                }
                else
                {
                    this.http = new BestHTTP.HTTPRequest(new System.Uri(this.fileUri), new OnRequestFinishedDelegate(OnHTTPRequestFinished));
                }
                // Allows 4 seconds to connect and 8 seconds for the whole request.
                this.http.ConnectTimeout = TimeSpan.FromSeconds(4f);
                this.http.Timeout = TimeSpan.FromSeconds(8f);
                this.http.Send();
                return this.http;
            }

            public void OnHTTPRequestFinished(HTTPRequest req, HTTPResponse resp)
            {
                HTTPRequestStates reqState = req.State;
                switch (reqState)
                {
                    case HTTPRequestStates.Error:
                        {
                            // Tag counts retries: on the first error Tag is null, so tag 0 passes
                            // 0 < 3 and Tag becomes 1; at Tag 3 the check fails, so there are at
                            // most three resends; other states are ignored.
                            int tag = ((req.Tag == null) ? 0 : ((int)req.Tag));
                            if (tag++ < 3)
                            {
                                req.Tag = tag;
                                req.Send();

                                FWDebugUtil.LogNote("HTTPRequest.Send retry {0}", tag);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            public void Preprocess()
            {
                if (this.http != null)
                {
                    if (this.funcBegin != null)
                        this.funcBegin(this.http, this.refData);
                }
            }

            public void Postprocess()
            {
                if (this.http != null)
                {
                    if (this.funcFinish != null)
                        this.funcFinish(this.http, this.refData);
                }
                // funcFinish runs before disposal, so the callback still sees the live request and
                // its response.
                this.Dispose();
            }

            public void OnFailed()
            {
                this.http = null;
            }

            public void Dispose()
            {
                if (this.http != null)
                {
                    this.http.Dispose();
                    this.http = null;
                }
            }

            public void OnPut()
            {
                // handle and refData aren't reset here; OnCreateHTTPRequest overwrites both on
                // reuse.
                this.fileUri = null;
                this.post = null;
                this.http = null;
                this.funcBegin = null;
                this.funcFinish = null;
            }
        }

        protected class HTTPBundlePool
        {
            /// <summary>
            /// At most five idle bundles are kept; any further returned bundles are left to the
            /// garbage collector.
            /// </summary>
            protected const int max = 5;
            public Queue<HTTPBundle> pool;

            public HTTPBundlePool()
            {
                this.pool = new Queue<HTTPBundle>();
            }

            public HTTPBundle Get()
            {
                if (this.pool.Count > 0)
                    return this.pool.Dequeue();
                return new HTTPBundle();
            }

            public void Put(HTTPBundle bundle)
            {
                if (bundle == null || this.pool.Count >= max)
                    return;
                bundle.OnPut();
                this.pool.Enqueue(bundle);
            }

            public void Clear()
            {
                this.pool.Clear();
            }
        }

        /// <summary>
        /// refdata is the object passed as weak to CreateHTTPRequest.
        /// </summary>
        public delegate void OnHTTPFunc(BestHTTP.HTTPRequest http, object refdata);

        public static void Create()
        {
            HTTPWrapMgr httpMgr = Get();
            httpMgr.StartDaemon();
        }

        public static void Destroy()
        {
            FWDebugUtil.LogNote("[HTTPWrapMgr] destroy...");
            // If no manager exists, Get builds one here only to destroy it at once.
            HTTPWrapMgr httpMgr = Get();
            httpMgr.OnDestroy();
            instance = null;
        }

        /// <summary>
        /// Create the H T TP request.
        /// </summary>
        /// <returns>The H T TP request.</returns>
        /// <param name="url">URL.</param>
        /// <param name="post">Post.</param>
        /// <param name="weak">Weak.</param>
        /// <param name="funcBegin">Func begin.</param>
        /// <param name="funcFinish">Func finish.</param>
        public static int CreateHTTPRequest(string url, byte[] post = null, object weak = null, OnHTTPFunc funcBegin = null, OnHTTPFunc funcFinish = null)
        {
            // Get builds the manager if needed, but without Create no coroutine processes its
            // queue.
            HTTPWrapMgr httpMgr = Get();
            return httpMgr.OnCreateHTTPRequest(url, post, weak, funcBegin, funcFinish);
        }

        /// <summary>
        /// Stops the H T TP request.
        /// </summary>
        /// <param name="handle">Handle.</param>
        public static void StopHTTPRequest(int handle)
        {
            HTTPWrapMgr httpMgr = Get();
            httpMgr.OnStopHTTPRequest(handle);
        }
    }
}
