/*
 * Keeps the named providers and consumers of one shader effect in separate static and dynamic
 * dictionaries and links each provider to the consumer registered under the same name. Anyone may
 * register providers, but only the concrete shader subclass may register consumers. Connect does
 * the pairing and the Synchronize methods ask consumers to update. Active reports true only while
 * every registered consumer says it is connected. Init, Draw and Update are left for each concrete
 * shader to implement.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Framework;
#endregion

namespace ShaderMaterial 
{
    /// <summary>
    /// Each NonSerialized attribute covers only the one field after it, so the content manager,
    /// device, effect and static provider dictionary are skipped, while the dynamic provider
    /// dictionary, the effect name and both consumer dictionaries are serialized with the object.
    /// </summary>
    [Serializable]
    public abstract class ShaderBase
    {
        //==================================================================================//
        #region Attributes ///
        #endregion
        //==================================================================================//
        #region Fields ///

        /// <summary>
        /// instantiate as an upper system or effect
        /// </summary>
        [NonSerialized]
        protected ContentManager content = null;
        [NonSerialized]
        protected GraphicsDevice device = null;

        [NonSerialized]
        protected Effect effectInstance = null;

        /// <summary>
        /// Generaly the parameters that will be stored in the collection and at init time get active from the memory 
        /// </summary>
        [NonSerialized]
        protected Dictionary<string, Provider> SProvider_Collection = new Dictionary<string, Provider>();
        /// <summary>
        /// Unlike the static provider dictionary above, this one has no NonSerialized attribute and
        /// is written out with the object. Connect matches its keys against dynamic consumer keys
        /// by ordinal, case-sensitive string equality, so names must agree exactly.
        /// </summary>
        protected Dictionary<string, Provider> DProvider_Collection = new Dictionary<string, Provider>();

        protected string Effect_Name = "";

        /// <summary>
        /// Set the Consumer dictionaries
        /// </summary>
        protected Dictionary<string, Consumer> SConsumer_Collection = new Dictionary<string, Consumer>();
        protected Dictionary<string, Consumer> DConsumer_Collection = new Dictionary<string, Consumer>();


        #endregion
        //==================================================================================//
        #region Proprieties ///
		/// <summary>
		/// Set and get the content manager 
		/// </summary>
		public ContentManager Content
		{
			get { return content; }
			set { content = value; }
		}

		/// <summary>
		/// Set and get the Device manager 
		/// </summary>
		public GraphicsDevice Device
		{
			get { return device; }
			set { device = value; }
		}
        #endregion
        //==================================================================================//
		//==================================================================================//
        #region Abstract ///
        #endregion
        //==================================================================================//
        #region Methods ///



        /// <summary>
        /// An abstract layer to assure that there is no dependency between client and server.
        /// The method allow the Provider to announce that it exists.
        /// </summary>
        public bool Add_Static_Provider(string Provider_Name, Provider provider)
        {
            // The null check matters because runtime deserialization does not run field
            // initializers, so the non-serialized static dictionary comes back null after the
            // object is rebuilt.
            if (null != SProvider_Collection)
            { 
                // A name already present is refused with false and the existing entry is kept, so
                // registering "World" twice leaves the first provider in place.
                if (false == SProvider_Collection.ContainsKey(Provider_Name))
                {
                    if (null != provider)
                        SProvider_Collection.Add(Provider_Name, provider);
                    return true;
                }
            }
            
            return false;
        }
        /// <summary>
        /// Same rules as the static version, but it works on the dynamic dictionary, which Connect
        /// pairs only with dynamic consumers.
        /// </summary>
        public bool Add_Dynamic_Provider(string Provider_Name, Provider provider)
        {
            if (null != DProvider_Collection)
            {
                if (false == DProvider_Collection.ContainsKey(Provider_Name))
                {
                    if (null != provider)
                        DProvider_Collection.Add(Provider_Name, provider);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An abstract layer to assure that there is no dependency between client and server.
        /// Only the specific automaton can be added to the collection.
        /// </summary>
        protected bool Add_Static_Consumer(string Consumer_Name, Consumer consumer)
        {
            // Protected, so only a subclass can declare which consumers the shader holds;
            // duplicate names are refused in the same way as for providers.
            if (null != SConsumer_Collection)
            {
                if (false == SConsumer_Collection.ContainsKey(Consumer_Name))
                {
                    if (null != consumer)
                        SConsumer_Collection.Add(Consumer_Name, consumer);
                    return true;
                }
            }

            return false;
        }
        protected bool Add_Dinamic_Consumer(string Consumer_Name, Consumer consumer)
        {
            if (null != DConsumer_Collection)
            {
                if (false == DConsumer_Collection.ContainsKey(Consumer_Name))
                {
                    if (null != consumer)
                        DConsumer_Collection.Add(Consumer_Name, consumer);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Links only what the dictionaries hold when it is called, so a provider or consumer added
        /// afterwards stays unlinked until Connect runs again. Static entries are paired only with
        /// static ones and dynamic entries only with dynamic ones.
        /// </summary>
        public void Connect()
        {
            if (SProvider_Collection != null && SConsumer_Collection != null)
            {
                foreach (string Provider in SProvider_Collection.Keys)
                {
                    foreach (string Consumer in SConsumer_Collection.Keys)
                    {
                        // For example, static provider keys "A" and "B" with a single consumer key
                        // "B" lead to one call, providerB.Connect(consumerB); "A" is left without
                        // a partner and is not reported.
                        if (Provider == Consumer)
                        {
                            SProvider_Collection[Provider].Connect(SConsumer_Collection[Consumer]);
                        }
                    }
                }
            }

            if (DProvider_Collection != null && DConsumer_Collection != null)
            {
                foreach (string Provider in DProvider_Collection.Keys)
                {
                    foreach (string Consumer in DConsumer_Collection.Keys)
                    {
                        if (Provider == Consumer)
                        {
                            DProvider_Collection[Provider].Connect(DConsumer_Collection[Consumer]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks every static consumer to synchronize and returns true even when there are none. It
        /// returns false only when either static dictionary is null, although only the consumers
        /// are iterated.
        /// </summary>
        public bool Static_Cosumer_Synchronize()
        {
            if (SProvider_Collection != null && SConsumer_Collection != null)
            {
                foreach (string Consumer in SConsumer_Collection.Keys)
                {
                    SConsumer_Collection [ Consumer].Synchronize();
                }
                return true;
            }

            return false;
        }
        /// <summary>
        /// Dynamic counterpart of the method above, with the same return rules.
        /// </summary>
        public bool Dynamic_Cosumer_Synchronize()
        {
            if (DProvider_Collection != null && DConsumer_Collection != null)
            {
                foreach (string Consumer in DConsumer_Collection.Keys)
                {
                    DConsumer_Collection [ Consumer].Synchronize();
                }
                return true;
            }

            return false;
        }
		#endregion
        //==================================================================================//
		#region Abstract implac+tation ///
		/// <summary>
		/// Inialize values for the effect say among devince 
		/// </summary>
		public abstract void Init();

		/// <summary>
		/// Passing in the parameters and making the sub effect.
		/// </summary>
		public abstract void Draw(); 

		/// <summary>
		/// Like Init and Draw, it has no body here; each concrete shader supplies it.
		/// </summary>
		public abstract void Update();

        #endregion
        //==================================================================================//
        #region Override ///
        #endregion
        //==================================================================================//
        #region Constructor ///
        #endregion
        //==================================================================================//
        #region Properties ///
        /// <summary>
        /// if all connectos are connected the shader gets active 
        /// </summary>
        public bool Active
        {
            // Returns false at the first consumer whose Connected is false, checking static
            // consumers before dynamic ones. With no consumers at all, or with both dictionaries
            // null, the shader counts as active.
            get
            {
                if (SConsumer_Collection != null)
                {
                    foreach (string name in SConsumer_Collection.Keys)
                    {
                        if (false == SConsumer_Collection[name].Connected)
                            return false;
                    }
                }
                if (DConsumer_Collection != null)
                {
                    foreach (string name in DConsumer_Collection.Keys)
                    {
                        if (false == DConsumer_Collection[name].Connected)
                            return false;
                    }
                }
                return true;
            }
        }
        #endregion
        //==================================================================================//
    }
}
