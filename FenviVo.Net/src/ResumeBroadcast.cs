namespace FenviVo.Net
{
	/// <summary>
	/// Summary description for ResumeBroadcast.
	/// </summary>
	public class ResumeBroadcast : NetMessage {

        #region Ctor
		/// <summary>
		/// Header-only message: no XML payload is written or expected.
		/// </summary>
		public ResumeBroadcast(Common.eOriginatorType originatorType) : 
            base(NetMessage.ID_RESUME_BROADCAST, originatorType)	{
		}

        public ResumeBroadcast(byte[] msg)	{
            this.DeSerialize(msg);
		}

        /// <summary>
        /// Valid once the base header parses; there is no body.
        /// </summary>
        protected override int DeSerialize(byte[] msg)	{
            int l = base.DeSerialize(msg);
            this._isValid = l > 0;
            return l;
		}
        #endregion

        #region Methods
        public override byte[] Serialize()	{
            return base.Serialize();
        }

        public override string ToString()	{
            return string.Format("ResumeBroadcast:{0}", 
                base.ToString());
        }
        #endregion
    }
}
