/*
 * Holds the state of one SNMP exchange: version, request id, error fields, bulk parameters, SNMPv3
 * header and USM security values, and an ordered list of variable bindings to send. Callers fill
 * the outgoing list with SetVariableBindings, SetVariableBindingsDirect or
 * SetWant2GetVariableBindings and read it back by index with GetVariableBindings or GetValue.
 * Properties starting with Rcv hold the matching values taken from a received message. SnmpInit,
 * Snmpv3Init and Snmpv3Clear reset error fields and protocol state between uses of the same
 * instance.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Library.Network.Snmp
{
    public class SnmpBase
    {
        /// <summary>
        /// One generator shared by all instances; Rnd32 draws the DES and AES salt seeds from it.
        /// </summary>
        private static readonly Random Rand = new Random();
        private readonly List<VariableBindings> _rcvData;
        /// <summary>
        /// Outgoing bindings in the order they were added; the index used by GetVariableBindings
        /// and GetValue is the position in this list.
        /// </summary>
        private readonly List<VariableBindings> _sendData;
        /// <summary>
        /// Twelve-byte template that Snmpv3Clear and EngineIdClear copy into V3AuthEngineId.
        /// </summary>
        public readonly byte[] V3AuthInitEngineId = new byte[12];
        public string ReadCommunity;
        public string RcvReadCommunity;
        public string RcvWriteCommunity;
        public string RcvV3ContextName;
        public string RcvV3UserName;
        public string V3ContextName;
        public string V3UserName;

        public string WriteCommunity;

        /// <summary>
        /// Starts as version 0 with a request id of 200 and five bulk repetitions. Each byte array
        /// gets a fixed size, and the auth parameter field gets 12 bytes until Snmpv3Init resizes
        /// it. Each new instance draws its own salt seeds.
        /// </summary>
        public SnmpBase()
        {
            Ver = 0;
            ErrIdx = 0;
            ErrSts = 0;
            NonRepeaters = 0;
            MaxRepetitions = 5;
            RequestId = 200;
            _sendData = new List<VariableBindings>();
            _rcvData = new List<VariableBindings>();
            WriteCommunity = "internal";
            ReadCommunity = "public";
            V3GlobalDataMsgid = 1;
            V3GlobalDataMaxSize = Snmpv3Constants.SnmpV3MsgMaxSize;
            V3GlobalDataMsgFlag = 0;
            V3GlobalDataSecurityModel = Snmpv3Constants.SnmpSecModelUsm;
            V3AuthEngineId = new byte[12];
            RcvV3AuthEngineId = new byte[12];
            V3AuthEngineBoots = 0;
            V3AuthEngineTime = 0;
            V3AuthParameters = new byte[12];
            RcvV3AuthParameters = new byte[12];
            V3PrivacyParameters = new byte[8];
            RcvV3PrivacyParameters = new byte[8];
            V3PrivacyProto = 1;
            V3AuthProto = 1;
            V3AuthKey = new byte[64];
            V3PrivacyKey = new byte[64];
            V3ContextEngineId = new byte[12];
            RcvV3ContextEngineId = new byte[12];
            // Passing uint.MaxValue makes Rnd32 take its full 32-bit path, so every seed may be
            // any uint value.
            V3SnmpDesSaltInteger = Rnd32(uint.MaxValue);
            V3SnmpAesSaltU64Low = Rnd32(uint.MaxValue);
            V3SnmpAesSaltU64High = Rnd32(uint.MaxValue);
        }

        public int Ver { get; set; }

        public int Operation { get; set; }

        public int ErrSts { get; set; }

        public int ErrIdx { get; set; }

        public int RequestId { get; set; }

        public int RcvOperation { get; set; }

        public int RcvVariableBindingsCount { get; set; }

        public int RcvRequestId { get; set; }

        public int NonRepeaters { get; set; }

        public int MaxRepetitions { get; set; }

        public int RcvNonRepeaters { get; set; }

        public int RcvMaxRepetitions { get; set; }

        public int V3GlobalDataMsgid { get; set; }

        public int V3GlobalDataMaxSize { get; set; }

        public byte V3GlobalDataMsgFlag { get; set; }

        public int V3GlobalDataSecurityModel { get; set; }

        public byte[] V3AuthEngineId { get; set; }

        public int V3AuthEngineBoots { get; set; }

        public int V3AuthEngineTime { get; set; }


        public int RcvV3GlobalDataMsgid { get; set; }

        public int RcvV3GlobalDataMaxSize { get; set; }

        public byte RcvV3GlobalDataMsgFlag { get; set; }

        public int RcvV3GlobalDataSecurityModel { get; set; }

        public byte[] RcvV3AuthEngineId { get; set; }

        public int RcvV3AuthEngineBoots { get; set; }

        public int RcvV3AuthEngineTime { get; set; }

        public byte[] V3AuthParameters { get; set; }

        public byte[] V3PrivacyParameters { get; set; }

        public int V3PrivacyProto { get; set; }

        public int V3AuthProto { get; set; }

        public byte[] V3AuthKey { get; set; }

        public byte[] V3PrivacyKey { get; set; }


        public uint V3SnmpDesSaltInteger { get; set; }

        public uint V3SnmpAesSaltU64Low { get; set; }

        public uint V3SnmpAesSaltU64High { get; set; }

        public string V3AuthPassword { get; set; }

        public string V3PrivacyPassword { get; set; }

        public byte[] V3ContextEngineId { get; set; }

        public byte[] RcvV3AuthParameters { get; set; }

        public byte[] RcvV3PrivacyParameters { get; set; }

        public byte[] RcvV3ContextEngineId { get; set; }

        /// <summary>
        /// Returns null for an index at or beyond the end of the list, so callers can walk indexes
        /// until they get null.
        /// </summary>
        public VariableBindings GetVariableBindings(int i)
        {
            return _sendData.Count > i ? _sendData[i] : null;
        }

        /// <summary>
        /// Returns the live list, not a copy, so adding or removing through it changes what will be
        /// sent.
        /// </summary>
        public List<VariableBindings> GetSendVariableBindingsAll()
        {
            return _sendData;
        }

        public int GetVariableBindingsCount()
        {
            return _sendData.Count;
        }

        /// <summary>
        /// Clears only the error status and index; the bindings, request id and version are kept.
        /// </summary>
        public void SnmpInit()
        {
            ErrIdx = 0;
            ErrSts = 0;
        }

        /// <summary>
        /// Sizes the auth parameter buffer by auth protocol number: 3 gives 24 bytes, 4 gives 32
        /// and 5 gives 48. Any other value keeps the current buffer, which is 12 bytes from the
        /// constructor. Also forces version 3, USM and the maximum message size. Set V3AuthProto
        /// before calling this.
        /// </summary>
        public void Snmpv3Init()
        {
            if (V3AuthProto == 3)
            {
                V3AuthParameters = new byte[24];
            }
            else if (V3AuthProto == 4)
            {
                V3AuthParameters = new byte[32];
            }
            else if (V3AuthProto == 5)
            {
                V3AuthParameters = new byte[48];
            }

            Ver = SnmpConstants.Version.V3;
            ErrIdx = 0;
            ErrSts = 0;
            V3GlobalDataMaxSize = Snmpv3Constants.SnmpV3MsgMaxSize;
            V3GlobalDataSecurityModel = Snmpv3Constants.SnmpSecModelUsm;
        }

        /// <summary>
        /// Resets the SNMPv3 header, flags and engine boots and time, and restores V3AuthEngineId
        /// to the template bytes. Auth parameters, keys and bindings stay as they are.
        /// </summary>
        public void Snmpv3Clear()
        {
            Ver = SnmpConstants.Version.V3;
            ErrIdx = 0;
            ErrSts = 0;
            V3GlobalDataMaxSize = Snmpv3Constants.SnmpV3MsgMaxSize;
            V3GlobalDataMsgFlag = 0;
            V3GlobalDataSecurityModel = Snmpv3Constants.SnmpSecModelUsm;
            V3AuthEngineBoots = 0;
            V3AuthEngineTime = 0;

            V3AuthEngineId = V3AuthInitEngineId;
            Buffer.BlockCopy(V3AuthInitEngineId, 0, V3AuthEngineId, 0, V3AuthInitEngineId.Length);
        }

        public void set_write_community(string com)
        {
            WriteCommunity = com;
        }

        public void set_read_community(string com)
        {
            ReadCommunity = com;
        }

        /// <summary>
        /// Copies exactly the template's 12 bytes into V3AuthEngineId. If that property has been
        /// given a shorter array, Buffer.BlockCopy throws ArgumentException.
        /// </summary>
        public void EngineIdClear()
        {
            Buffer.BlockCopy(V3AuthInitEngineId, 0, V3AuthEngineId, 0, V3AuthInitEngineId.Length);
        }

        /// <summary>
        /// Returns false and adds nothing when VariableBindings.Set rejects the data. Otherwise the
        /// new binding goes at the end of the send list.
        /// </summary>
        public bool SetVariableBindings(OidData data)
        {
            var variableBindings = new VariableBindings();

            if (variableBindings.Set(data) == false)
            {
                return false;
            }

            _sendData.Add(variableBindings);
            return true;
        }

        /// <summary>
        /// Adds the object as given, without any Set check, so later changes to it show up in the
        /// send list.
        /// </summary>
        public void SetVariableBindingsDirect(VariableBindings data)
        {
            _sendData.Add(data);
        }

        /// <summary>
        /// Queues a binding that carries only the OID. Operation is set to 0 only when the binding
        /// is accepted; on failure both the list and Operation stay unchanged.
        /// </summary>
        public bool SetWant2GetVariableBindings(string oid)
        {
            var dat = new OidData {Oid = oid};
            var bind = new VariableBindings();

            if (bind.Set(dat) == false)
            {
                return false;
            }

            _sendData.Add(bind);
            Operation = 0;
            return true;
        }

        public void VariableBindingsClear()
        {
            _sendData.Clear();
        }

        /// <summary>
        /// Returns -1 and leaves data untouched when i is at or past the end of the list. Otherwise
        /// the binding fills data and the method returns 0.
        /// </summary>
        public int GetValue(int i, ref OidData data)
        {
            if (_sendData.Count <= i)
            {
                return -1;
            }

            _sendData[i].Get(ref data);

            return 0;
        }

        public void IncrementRequestId()
        {
            RequestId++;
        }

        /// <summary>
        /// Returns a random value from 0 to u inclusive. Below int.MaxValue, Random.Next(u + 1)
        /// covers the range directly. Otherwise two draws are combined and retried until the result
        /// is at most u.
        /// </summary>
        private static uint Rnd32(uint u)
        {
            uint uCalc;
            if (u < int.MaxValue)
            {
                return (uint) (Rand.Next((int) (u + 1)));
            }

            while (true)
            {
                // The result is a multiple of 4 between 0 and 0xFFFFFFFC; the shift may pass the
                // int sign bit, but the uint cast keeps the bits. For example, 0x3FFFFFFF becomes
                // 0xFFFFFFFC, and adding Next(4)=3 gives 0xFFFFFFFF.
                uCalc = (uint) (Rand.Next(0x40000000) << 2);

                if (uCalc <= u)
                {
                    uCalc = (uint) (uCalc + Rand.Next(4));

                    if (uCalc <= u)
                    {
                        break;
                    }
                }
            }

            return uCalc;
        }
    }
}
