/*
 * Keeps one sender's tree-based reliable delivery state: a tree position and parent, TCP-style
 * congestion values and round-trip estimates. Acks from child receivers go through
 * updateSenderDRSeqNo1 (or updateSenderDRSeqNo and updateNewDRSeqNo). Under _drSync, these merge
 * each child's stable sequence number into the originating sender's round. A round commits when
 * the reported bits equal that sender's master position bitmap: the least number is kept, the
 * window and retransmit timer advance, and _cwnd and _ssThresh are adjusted. Duplicate acks drive
 * fast retransmit, and ffSend picks the resend point from the receiver's bitmap. setPosition and
 * setNewPathPositionForReceiver hand out position bits, and updateMasterBitMaps pushes the masks
 * to every receiver in the endpoint's list.
 */
using System;
using System.Collections;
using System.Net;
using com.cyvilix.common;

namespace com.cyvilix.reliable{
    /// <Summary>
    ///  CLASS : Sender
    ///
    /// </Summary>
    public class Sender : Entity
    {
        /// <summary>
        /// Cap on the value of a single position bit in setPosition. Starting from the
        /// constructor's 0x1, bits 2, 4 and 8 fit under 13 but 16 does not, so that method hands
        /// out at most three child positions.
        /// </summary>
        public static uint MAX_CHILDREN_BOOL = 13;
        /*
         *  States of this entity
         */
        public  static uint INIT                                        = 1;
        /// <summary>
        /// Integer codes for protocol events and timers, from INIT above through
        /// SELECTED_PARENT_TIMER. Their values overlap with those of the other constant groups, so
        /// a value only has meaning together with the group it was taken from.
        /// </summary>
        public  static uint GOT_BIND                                    = 2;
        public  static uint GOT_BIND_REPLY                              = 3;
        public  static uint GOT_PROBE                                   = 4;
        public  static uint GOT_PROBE_REPLY                             = 5;
        public  static uint GOT_PROBE_REPLY_ACK                         = 6;
        public  static uint PROBE_TIMER_EVENT                           = 8;
        public  static uint PROBE_TIMEOUT                               = 9;
        public  static uint AD_TIMER_EVENT                              = 10;
        public  static uint PROBE_REPLY_ACK_TIMER_EVENT                 = 11;
        public  static uint SESSION_TIMER_EVENT                         = 12;
        public  static uint SESSION_ANNOUNCE_TIMER_EVENT                = 13;
        public  static uint GOT_SESSION_ANNOUNCEMENT                    = 14;
        public  static uint GOT_DATA_ACK                                = 15;
        public  static uint PARENT_DEAD                                 = 16;
        public  static uint DEAD_PACK                                   = 17;
        public  static uint SESSION_CLOSE                               = 18;
        public  static uint PARENT_REJECTED                             = 19;
        public  static uint PARENT_ACCEPTED                             = 20;
        public  static uint RECEIVED_NOTIFICATION_OF_ALL_INIT_COMPLETE  = 21;
        public  static uint RECEIVED_NOTIFICATION_OF_INIT_COMPLETE_ACK  = 22;
        public  static uint SENDER_NOTIFICATION_OF_INIT_COMPLETE_TIMER_EVENT = 23;
        public  static uint GOT_SESSION_RESET                           = 24;
        public  static uint SELECTING_PARENT                            = 25;
        public  static uint SELECTED_PARENT_TIMER                       = 26;

        /*
         *      Possible States
         */

        public static uint UNINITIALIZED        = 1 ;
        /// <summary>
        /// Values for _state, each a distinct power of two from UNINITIALIZED = 1 upward. dumpState
        /// compares _state for equality, so only single values get a name.
        /// </summary>
        public static uint DONE                 = 2 ;
        public static uint SESSION_OPEN         = 4 ;
        public static uint SESSION_CLOSED       = 8 ;
        public static uint AM_BOUND             = 16;
        public static uint SELECTED_PARENT      = 32;
        public static uint PARENT_DONE          = 64;

        /*
         *  Possible return values in H_DataProc
         */

        public static uint NEED_ACK             = 0;
        /// <summary>
        /// Results of the DR update methods and ffSend, starting at NEED_ACK = 0. Within this class
        /// only UCAST_ACK, IGNORE, NEED_RETRAN and PACK_UNAVAILABLE are returned.
        /// </summary>
        public static uint PACK_ALREADY_EXISTS  = 1;
        public static uint GOT_NEXT             = 2;
        public static uint STABLE               = 3;
        public static uint IGNORE               = 4;
        public static uint NEED_RETRAN          = 5;
        public static uint NEED_NEXT_RETRAN     = 6;
        public static uint UCAST_ACK            = 7;
        public static uint WAIT                 = 8;
        public static uint PACK_UNAVAILABLE     = 9;

        /*
         *congestion States of this entity
         */
        public  static uint SLOW_START          = 1;
        /// <summary>
        /// Values for _congestionState: SLOW_START is set in the constructor and whenever _cwnd
        /// collapses to 1, FAST_RETRANSMIT on the third duplicate ack, and CONGESTION_AVOIDANCE
        /// when a full round or recovery ends fast retransmit.
        /// </summary>
        public  static uint FAST_RETRANSMIT     = 2;
        public  static uint CONGESTION_AVOIDANCE= 3;

        /*
         *  Values of 'ackMasterConflictState'
         */
        public static uint ACK_MASTER_OK                        = 0;
        /// <summary>
        /// Values for _ackMasterConflictFlag; the constructor starts it at ACK_MASTER_OK.
        /// </summary>
        public static uint ACK_MASTER_DEAD                      = 1;
        public static uint ACK_MASTER_CONFLICT_SUPRESS          = 2;
        public static uint ACK_MASTER_CONFLICT_CLEAR            = 3;
        public static uint ACK_MASTER_CONFLICT_WAITING          = 4;
        public static uint ACK_MASTER_CONFLICT_SUPRESS_SCHEDULED= 5;
        public static uint IGNORE_PROBE_ACK                     = 6;
        /*
         *      New Path message states
         */
        public  static uint NEW_PATH_NO_SPACE   = 7;
        /// <summary>
        /// These new path states continue the numbering from the ack master values, so the two
        /// groups do not share a value.
        /// </summary>
        public  static uint NEW_PATH_YES_SPACE  = 8;
        public  static uint NEW_PATH_DONE       = 9;
        /// <summary>
        /// _minRTO and _maxRTO are the bounds that getRto clamps its result to.
        /// </summary>
        public static uint _minRTO              = 20 ;
        public static uint _maxRTO              = 600000 ;
        public uint _bitMap;
        public int _levelTTL;
        public uint _drTTL;
        public uint _state;
        public IPAddress _parent;
        public uint _parentPort;
        public int _parentTTL;
        public ushort _parentID;
        public ushort _treeLevel;
        public ushort _ackMasterID;
        /// <summary>
        /// Compared to _seqNo by updateSSThresh to count packets in flight across a wrap; resetSeq
        /// returns it to 0 just before MAX_SEQ.
        /// </summary>
        public uint _maxSeqNo;
        public uint _rto=20;
        /// <summary>
        /// A single duplicate-ack counter for the whole sender, used by updateSenderDRSeqNo1 and
        /// ffSend. It is cleared when a round commits, whichever receiver sent the acks.
        /// </summary>
        public uint _dupAcks;
        public uint _retranHigh;
        public uint _receiverLastBitMap;
        public uint _numRetries;
        public uint _ssThresh;
        /// <summary>
        /// Congestion window in packets. Slow start grows it by one per advancing ack; congestion
        /// avoidance grows it by one per _cwnd+1 acks, with _cwndCount counting those acks.
        /// </summary>
        public uint _cwnd;
        public uint _cwndCount;
        public uint _lastSentSeqNo;
        public uint snd_max;
        public bool _forceSend;
        /// <summary>
        /// Smoothed round-trip time kept scaled by 8. _mdev below is the deviation scaled by 4.
        /// This lets estimateRtt update both with shifts only.
        /// </summary>
        public uint _srtt;
        public uint _mdev;
        public uint _fastRecover;
        public uint _fastStable;
        public uint _congestionState;
        public uint _sendHigh;
        public ushort _receiverIDHigh;
        public EndPoint _endPoint;
        public long _time;
        public ushort _sessionID=100;
        public uint _maxKnownTime = 0;
        public uint _ackMasterConflictFlag;
        /// <summary>
        /// One bit per position handed out under this sender. Bit 0 is set in the constructor and
        /// stripped when updateMasterBitMaps builds the self receiver's mask. uint.MaxValue makes
        /// both position methods refuse.
        /// </summary>
        public uint _masterPositionBitMap;
        /// <summary>
        /// The master bits that setNewPathPositionForReceiver handed out. updateMasterBitMaps
        /// removes these from every other receiver's mask.
        /// </summary>
        public uint _newPathPositionBitMap;
        /// <summary>
        /// Set when fast retransmit starts or ffSend chooses a resend point; ffSend clears it on
        /// entry.
        /// </summary>
        public bool _skip;
        /// <summary>
        /// Top of the sequence space; updateSSThresh measures wrapped distances against it and
        /// resetSeq wraps at it.
        /// </summary>
        public uint MAX_SEQ;
        public bool _ignoreProbeReply;


        /// <summary>
        /// Guards the stable-number merge, the position bitmaps and the congestion fields they
        /// touch. setPosition calls updateMasterBitMaps while holding it, which works because a C#
        /// lock can be re-entered by the thread that owns it.
        /// </summary>
        public object    _drSync = new Object();

        public bool _ackMaster  = false;


        /// <summary>
        /// Builds the sender in UNINITIALIZED state with a one-packet window in slow start. id,
        /// cacheSize and seqNo go to the base constructor. _maxSeqNo is first copied from _seqNo
        /// and then set to 0 further down, so it starts at 0.
        /// </summary>
        public Sender( ushort id, uint cacheSize, uint seqNo, EndPoint endPoint )
        : base( id, cacheSize, seqNo )
        {
            _receiverIDHigh             = id;
            _maxSeqNo                   = _seqNo;
            _endPoint                   = endPoint;                         //      Save this endpoint
            _bitMap                     = 0;
            _levelTTL                   = -1;
            _drTTL                      = 0;
            _state                      = UNINITIALIZED;
            _parentPort                 = 0;
            _parentTTL                  = 128;                              //      Maximum Ttl possible.
            _parentID                   = 0;
            _treeLevel                  = 128;

            _ackMasterID                = 0;

            _maxSeqNo                   = 0;
            _dupAcks                    = 0;
            // _retranHigh and _ssThresh start at the same large constant. With _cwnd at 1 this
            // keeps updateCwnd in its slow-start branch until a loss sets a real threshold.
            _retranHigh                 = 0x44444444;
            _rto                        = 6000;                             //      retrans timer has to run for 6 secs
            _ssThresh                   = 0x44444444;
            _cwnd                       = 1;

            _cwndCount                  = 0;
            _lastSentSeqNo              = 0;
            snd_max                     = 0;
            _forceSend                  = false;
            // _srtt 100 is 12 after the >>3 scaling. With _mdev 0, the first getRto computes 12
            // and raises it to _minRTO, 20.
            _srtt                       = 100;
            _mdev                       = 0;
            _fastRecover                = 0;
            _fastStable                 = 0;
            _congestionState            = SLOW_START;
            _sendHigh                   = 0;
            _ackMasterConflictFlag      = ACK_MASTER_OK;
            // Bit 0 is held by the sender itself, so setPosition gives children bits from 1
            // upward.
            _masterPositionBitMap       = 0x1;
            _newPathPositionBitMap      = 0x0;
            _skip                       = false;
            MAX_SEQ                     = 2147483647;  //     Max seq 's are taken from 0-MAX_SEQ.
            _ignoreProbeReply           = false;
            _time                       = 0;
        }

        /**
         * @brief updateCwnd:   update the congestion windown based
         * on the what state the congestion window is in.
         */
        public void updateCwnd()
        {
            // Slow start adds one packet per call while the window is below _ssThresh; for
            // example, 3 becomes 4 when _ssThresh is 8.
            if( _cwnd < _ssThresh )
                _cwnd++;
            else {
                // Congestion avoidance: _cwndCount runs from 0 to _cwnd. With _cwnd 4, the window
                // reaches 5 only on the fifth call, about one packet per window's worth of acks.
                if(_cwndCount >= _cwnd) {
                    _cwnd++;
                    _cwndCount = 0;
                }else
                    _cwndCount++;
            }
            // Keeps the window at least one packet if it ever reaches zero.
            _cwnd=(_cwnd==0)?1:_cwnd;
        }

        /**
         * @brief updateSSThresh sender updates slow start threshold
         * after it received retransmit request from one of the receivers
         */

        public void updateSSThresh()
        {
            // Packets in flight from _seqNo up to _maxSeqNo. When _maxSeqNo has wrapped below
            // _seqNo, the distance up to MAX_SEQ-1 is used instead. For example, _seqNo 100 and
            // _maxSeqNo 110 give 10.
            uint packsInTransit=(_maxSeqNo<_seqNo)?MAX_SEQ-1-_seqNo:_maxSeqNo-_seqNo;
            // The new threshold is the smaller of packets in flight and half the window, never
            // below 2. With 10 in flight and _cwnd 16 it becomes 8.
            _ssThresh= (packsInTransit< (_cwnd>>1))? packsInTransit:(_cwnd>>1);
            _ssThresh=_ssThresh>2?_ssThresh:2;

        }

        /**
         * @brief updateDrSSThresh sender updates slow start threshold
         * after it received retransmit request from one of the receivers
         */

        public void updateDrSSThresh()
        {
          // Halves the window into the threshold without looking at packets in flight, with a
          // floor of 2: _cwnd 5 gives 2 and _cwnd 20 gives 10.
          _ssThresh =(_cwnd>>1);
          _ssThresh=_ssThresh>2?_ssThresh:2;

        }

        /// <summary>
        /// Folds one measured round trip into the scaled averages. The error against _srtt/8 is
        /// added to _srtt, and the error's magnitude against _mdev/4 is added to _mdev. Example:
        /// _srtt 100, _mdev 0 and mrtt 40 give an error of 28, so _srtt becomes 128 and _mdev 28.
        /// </summary>
        public  void estimateRtt(uint mrtt ) {
            // A sample that is zero, or negative after the cast to int, counts as 1.
            int m=(int)mrtt;
            if(m<0)
                m=1;
            if(m==0)
                m=1;
            if(_srtt!=0) {
                m-=(int)(_srtt>>3);
                // A negative error is added through the uint cast; in unchecked arithmetic this
                // wraps, so it lowers _srtt.
                _srtt += (uint)m;
                if(m<0)
                    m=-m;
                m-=(int)(_mdev>>2);
                _mdev+=(uint)m;
            } else {
                // With no history, the sample seeds both values: _srtt becomes 8m and _mdev 4m.
                _srtt=(uint)(m<<3);
                _mdev=(uint)(m<<2);
            }
            if(EndPoint.debug3)
            {
                Log.Message(" mrtt "+ mrtt+" srtt "+_srtt +" mdev "+ _mdev);
            }
        }

        /// <summary>
        /// The timeout is _srtt&gt;&gt;3 plus the scaled _mdev, clamped to the range from _minRTO
        /// to _maxRTO and stored in _rto. With _srtt 128 and _mdev 28 it is 16 + 28 = 44.
        /// </summary>
        public uint getRto(){
            _rto = (_srtt >>3)+(_mdev);
            if(_rto > _maxRTO )
                _rto = _maxRTO ;
            else if (_rto < _minRTO )
                _rto = _minRTO;
            if(EndPoint.debug5) Log.Message(" rto : " + _rto);

            return _rto;
        }


        /// <summary>
        /// Merges one child's reported stable number into origSender's collection round. It returns
        /// UCAST_ACK in every case except a round still waiting for other children, which returns
        /// IGNORE. A report equal to the current stable number changes nothing.
        /// </summary>
        public uint updateNewDRSeqNo(   Receiver origSender,
                                        uint positionBitMap,
                                        uint lastStableSeqNo) {

            lock (_drSync) {
                // Smaller seq, just ignore, this is a dup ack.
                if( lastStableSeqNo < origSender._drStableSeqNo )
                    return UCAST_ACK;
                else if( lastStableSeqNo ==  origSender._drStableSeqNo ){

                }
                else if( lastStableSeqNo >  origSender._drStableSeqNo ){
                    // Records this child's bit and keeps the least number reported. Example with
                    // master 0b111: children 1 and 2 report 50 and 45, leaving map 0b011 and least
                    // 45. When child 4 then reports 60, the map equals the master and 45 is
                    // committed.
                    origSender._drNextBitMap |= positionBitMap;
                    origSender._leastDrStableSeqNo = (lastStableSeqNo <
                            origSender._leastDrStableSeqNo)?
                        lastStableSeqNo:origSender._leastDrStableSeqNo;
                    if(EndPoint.debug5)
                        Log.Message(" Sender: Least stable: "+
                                origSender._leastDrStableSeqNo + " last stable "+
                                lastStableSeqNo);

                    // Are all receivers in transmission region
                    if( origSender._drNextBitMap != origSender._masterPositionBitMap )
                        return IGNORE;

                    // Just forward the stable seq number.
                    origSender._drStableSeqNo = origSender._leastDrStableSeqNo;
                    // Committing moves origSender's window to the new stable number. The position
                    // map, dead map and least value are then reset so the next round starts empty.
                    // Least goes back to Int32.MaxValue so any report is smaller.
                    origSender.updateWindow( origSender._drStableSeqNo );
                    // Mark it for next time.
                    origSender._drNextBitMap = 0;
                    origSender._deadBitMap = 0;
                    origSender._leastDrStableSeqNo = Int32.MaxValue;
                    if(EndPoint.debug5)
                        Log.Message( " Sender: drStableSeqNo: "
                                + origSender._drStableSeqNo + " last stable "+
                                lastStableSeqNo +
                                " LeastStableSeqNo "+
                                origSender._leastDrStableSeqNo);
                    return UCAST_ACK;
                }
                return UCAST_ACK;
            }
        }

        /// <summary>
        /// Ack handler that counts duplicates per receiver. ackno is the child's stable number and
        /// lastack is origSender's committed one, read once under the lock. The branches then
        /// handle a child that is fully caught up, a duplicate, an advance, and a number behind the
        /// commit.
        /// </summary>
        public uint updateSenderDRSeqNo(Receiver origSender,
                Receiver receiver,
                CyviLixPacket mPack) {
            lock (_drSync) {
                uint ackno= mPack._drStableSeqNo;
                uint lastack= origSender._drStableSeqNo;
                uint positionBitMap=receiver._positionBitMap;
                uint tSval=mPack._tSval;
                bool ackForOrigSender=mPack._ackForOrigSender;
                bool delAck=mPack._fack2;

                if(EndPoint.debug5) {
                    Log.Message(" ackno "+ackno+" lastack "+lastack+" positionBitMap "+ positionBitMap+" tSval "+ tSval + " ackForOrigSender "+ ackForOrigSender+" delAck "+ delAck);
                }

                if(delAck && EndPoint.debug5)
                    Log.Message("Is a double ack");
                // Nothing new and nothing outstanding: the child is already stable at the last
                // packet sent.
                if(ackno==lastack && ackno==origSender._seqNo)
                    return IGNORE;
                // Smaller seq, dup acks or ignore
                if(ackno==lastack) {
                    // Duplicate ack. From the third one from this receiver, the retransmit timer
                    // fires at once and fast retransmit starts with half the unacked span as
                    // threshold: snd_max 120 and lastack 100 give _ssThresh 10 and _cwnd 13. Later
                    // duplicates inflate _cwnd by one, and fewer than three fall through to
                    // IGNORE.
                    receiver.acked=0;
                    receiver._dupacks++;
                    if(receiver._dupacks >=3) {
                        if(_congestionState!=FAST_RETRANSMIT) {
                            origSender._retranTimer.rexmit(origSender);
                            origSender._lastSentSeqNo=ackno;
                            _ssThresh=(origSender.snd_max-lastack)/2;
                            if(_ssThresh<2)
                                _ssThresh=2;
                            _cwnd=_ssThresh+3;
                            _congestionState = FAST_RETRANSMIT;
                        } else
                            _cwnd++;
                        return NEED_RETRAN;
                    }
                } else if(ackno >lastack) {
                    // Same round merge as updateNewDRSeqNo, but the least value is also capped at
                    // origSender._seqNo so a commit never passes what was sent.
                    origSender._drNextBitMap |= positionBitMap;
                    origSender._leastDrStableSeqNo =
                        (origSender._leastDrStableSeqNo <ackno)?
                        origSender._leastDrStableSeqNo:ackno;
                    origSender._leastDrStableSeqNo =
                        (origSender._leastDrStableSeqNo<origSender._seqNo)?
                        origSender._leastDrStableSeqNo:origSender._seqNo;
                    if(EndPoint.debug5)
                        Log.Message("Least stable "+origSender._leastDrStableSeqNo+" mPackLastStable "+ackno + " Dr stable "+origSender._drStableSeqNo);

                    // go thru all the stations and get to the
                    // least of the stables.
                    if(origSender._drNextBitMap != origSender._masterPositionBitMap)
                    {
                        if( EndPoint.debug5 )
                            Log.Message( "Ignoring this: " +origSender._drNextBitMap+ " MB "+origSender._masterPositionBitMap);

                        return IGNORE;
                    }

                    // A full round ends fast retransmit and drops the window back to the
                    // threshold.
                    if(_congestionState==FAST_RETRANSMIT) {
                        _congestionState=CONGESTION_AVOIDANCE;
                        _cwnd=_ssThresh;
                    }

                    origSender._drStableSeqNo=origSender._leastDrStableSeqNo;
                    origSender._deadCounter=0;
                    origSender._deadBitMap = 0;
                    origSender.updateWindow(origSender._drStableSeqNo);
                    origSender._drNextBitMap = 0;
                    origSender._leastDrStableSeqNo=Int32.MaxValue;
                    if(EndPoint.debug5)
                        Log.Message("Least stable "+origSender._leastDrStableSeqNo+" mPackLastStable "+ackno + " Dr stable "+origSender._drStableSeqNo);
                    // get the least, ok we got that, so we have full bitmap now
                    // update drstable seq and leastseqno and reset drbitmap.
                    // at the same time we are also taking all the receivers to the same level.
                    // celebreate the moment with the rtt esimation.
                    if(origSender._id==_id && !ackForOrigSender)
                        estimateRtt(CyviLixClock.diff(tSval));
                    else if(origSender._id!=_id) {
                        if(ackForOrigSender)
                            estimateRtt(CyviLixClock.diff(tSval));
                    }
                    // The RTT sample above is taken only when the ack matches the stream it is
                    // for: for this sender's own stream when the ack is not flagged for an
                    // original sender, and for another sender's stream only when it is. The window
                    // then grows.
                    updateCwnd();
                    // For another sender's stream, the ack is passed on through the endpoint with
                    // the packet's original timestamp and flag.
                    if(origSender._id!=_id)
                        _endPoint.sendDataAck(origSender,mPack._tSval, mPack.isAckForOrigSender());
                    // The retransmit timer is pushed out by the fresh timeout and this receiver's
                    // duplicate count is cleared. NEED_RETRAN follows unless every sent packet is
                    // now stable.
                    origSender._retranTimer.advanceRetran(getRto());
                    receiver._dupacks=0;
                    if(origSender._seqNo==origSender._drStableSeqNo)
                        return IGNORE;
                    return NEED_RETRAN;
                } else if(ackno<origSender._drStableSeqNo) {
                    if(EndPoint.debug5) {
                        Log.Message("Sending Dead pack for Origsender: " +origSender._id +
                                " Packs laststable " + ackno + " OrigSender's drstableSeqNo "+
                                origSender._drStableSeqNo + " origsender's bitmap "+
                                origSender._masterPositionBitMap);
                    }
                    // The child is behind the commit. If its number is still above origSender's
                    // trailing number, the commit is rolled back to it and the round restarts with
                    // only this child's bit, so data is resent from there. Otherwise the ack is
                    // dropped.
                    if(ackno>origSender._trailingSeqNo) {
                        Log.Message("I have this pack: "+ackno+" trailing "+ origSender._trailingSeqNo);
                        origSender._drStableSeqNo=ackno;
                        origSender._leastDrStableSeqNo=origSender._drStableSeqNo;
                        origSender._drNextBitMap=receiver._positionBitMap;
                        return NEED_RETRAN;
                    } else {
                        Log.Message("Sending pack unavailable");
                        return IGNORE;
                    }
                } else {
                    if(EndPoint.debug5)
                        Log.Message("DK what this is");
                }
                return IGNORE;
            }
        }

        /// <summary>
        /// Ack handler with one duplicate counter for the whole sender, where fast recovery is
        /// steered by the receiver's bitmap through ffSend. _forceSend is cleared first and set
        /// again only on paths that want an immediate send.
        /// </summary>
        public uint updateSenderDRSeqNo1(Receiver origSender,
                Receiver receiver,
                CyviLixPacket mPack) {
            lock (_drSync) {
                uint positionBitMap=receiver._positionBitMap;
                uint ackno= mPack._drStableSeqNo;
                uint tSval=mPack._tSval;
                bool ackForOrigSender=mPack._ackForOrigSender;
                bool delAck=mPack._fack2;

                origSender._forceSend = false;

                if(delAck && EndPoint.debug5)
                    Log.Message("Is a double ack");

                if(ackno < origSender._drStableSeqNo) {
                    if(EndPoint.debug5) {
                        Log.Message("Sending Dead pack for Origsender: " +origSender._id +
                                " Packs laststable " + ackno + " OrigSender's drstableSeqNo "+
                                origSender._drStableSeqNo + " origsender's bitmap "+
                                origSender._masterPositionBitMap);
                    }
                    // Same rollback as updateSenderDRSeqNo. A number at or below the trailing one
                    // is reported as PACK_UNAVAILABLE, not IGNORE, so the caller can tell the two
                    // cases apart.
                    if(ackno>origSender._trailingSeqNo) {
                        Log.Message("I have this pack: "+ackno+" trailing "+ origSender._trailingSeqNo);
                        origSender._drStableSeqNo=ackno;
                        origSender._leastDrStableSeqNo=origSender._drStableSeqNo;
                        origSender._drNextBitMap=receiver._positionBitMap;
                        return NEED_RETRAN;
                    } else {
                        Log.Message("Sending pack unavailable");
                        return PACK_UNAVAILABLE;
                    }
                } else if(ackno==origSender._drStableSeqNo && ackno==origSender._seqNo) {
                    return IGNORE;
                } else if(ackno==origSender._drStableSeqNo) {
                    // A delayed double ack counts as two duplicates. Below three, outside fast
                    // retransmit and with a window above 4, the duplicate is absorbed. With a
                    // window of 4 or less, each duplicate goes on to ffSend so sending continues.
                    if(delAck)
                        _dupAcks++;
                    _dupAcks++;
                    if(_dupAcks < 3 && _congestionState!=FAST_RETRANSMIT && _cwnd > 4)
                        return IGNORE;
                    // Exactly the third duplicate, or the fourth when it came as a double ack,
                    // triggers a resend from the stable packet. Fast retransmit is entered only if
                    // not already active and ackno is above origSender._sendHigh.
                    if(_dupAcks == 3 || (delAck && _dupAcks == 4)) {
                        if((_congestionState!=FAST_RETRANSMIT) && ackno > origSender._sendHigh) {
                            _congestionState=FAST_RETRANSMIT;
                            // The threshold is half the window when ackno plus the window reaches
                            // past snd_max, otherwise half the unacked span. Example: _cwnd 20,
                            // ackno 100 and snd_max 110 give 10, so _cwnd becomes 13. The stable
                            // point, recover point and threshold are saved on origSender for the
                            // partial-ack steps below.
                            if(ackno+_cwnd> origSender.snd_max)
                                _ssThresh = _cwnd >>1;
                            else
                                _ssThresh = (origSender.snd_max - ackno) >>1;
                            origSender._fastStable=ackno;
                            origSender._fastRecover=origSender.snd_max;
                            if(_ssThresh < 2)
                                _ssThresh = 2;
                            origSender._fastThresh=_ssThresh;
                            _cwnd = _ssThresh + 3;
                            // Restarts ffSend's bitmap scan at the stable number.
                            origSender._bitMapPos=0;
                            _skip=true;

                            if(EndPoint.debug5) {
                                Log.Message(" recover "+ origSender._fastRecover +
                                        " Fast STable "+origSender._fastStable +
                                        " ssthresh "+_ssThresh);
                            }
                        }
                        origSender._lastSentSeqNo=ackno;
                        origSender._forceSend = true;
                        return NEED_RETRAN;
                    }
                    // Any other duplicate lets ffSend choose between new data and the next hole in
                    // the receiver's bitmap.
                    return ffSend(origSender,mPack,false);
                } else if(ackno >origSender._drStableSeqNo) {
                    // Round merge, capped at origSender._seqNo as in updateSenderDRSeqNo.
                    origSender._drNextBitMap |= positionBitMap;
                    origSender._leastDrStableSeqNo =
                        (origSender._leastDrStableSeqNo <ackno)?
                        origSender._leastDrStableSeqNo:ackno;
                    origSender._leastDrStableSeqNo =
                        (origSender._leastDrStableSeqNo<origSender._seqNo)?
                        origSender._leastDrStableSeqNo:origSender._seqNo;
                    if(EndPoint.debug5)
                        Log.Message("Least stable "+origSender._leastDrStableSeqNo+" mPackLastStable "+ackno + " Dr stable "+origSender._drStableSeqNo);

                    // go thru all the stations and get to the
                    // least of the stables.
                    if(origSender._drNextBitMap!= origSender._masterPositionBitMap)
                    {
                        if(EndPoint.debug5)
                            Log.Message( "Ignoring this: " +origSender._drNextBitMap+ " MB "+origSender._masterPositionBitMap);

                        return IGNORE;
                    }

                    origSender._drStableSeqNo=origSender._leastDrStableSeqNo;
                    // A full round clears the dead tracking and the shared duplicate count before
                    // the window moves.
                    origSender._deadCounter=0;
                    origSender._deadWaitTime=0;
                    origSender._deadBitMap = 0;
                    _dupAcks=0;
                    origSender.updateWindow(origSender._drStableSeqNo);
                    origSender._drNextBitMap = 0;
                    origSender._leastDrStableSeqNo=Int32.MaxValue;
                    if(EndPoint.debug5)
                        Log.Message("Least stable "+origSender._leastDrStableSeqNo+" mPackLastStable "+ackno + " Dr stable "+origSender._drStableSeqNo);

                    // get the least, ok we got that, so we have full bitmap now
                    // update drstable seq and leastseqno and reset drbitmap.
                    // at the same time we are also taking all the receivers to the same level.
                    // celebreate the moment with the rtt esimation.
                    if(origSender._id==_id && !ackForOrigSender)
                        estimateRtt(CyviLixClock.diff(tSval));
                    else if(origSender._id!=_id) {
                        if(ackForOrigSender)
                            estimateRtt(CyviLixClock.diff(tSval));
                    }

                    // A window that has fallen to 1 or 0 restarts slow start with the large
                    // initial threshold.
                    if(_cwnd <= 1) {
                        _cwnd = 1;
                        _ssThresh = 0x44444444;
                        _congestionState = SLOW_START;
                    }
                    // Outside fast retransmit the window grows once per advancing ack, or twice
                    // for a double ack.
                    if(_congestionState!=FAST_RETRANSMIT) {
                        updateCwnd();
                        if(delAck)
                            updateCwnd();
                    }
                    if(EndPoint.debug5) Log.Message("CCWND "+_cwnd);
                    origSender._retranTimer.advanceRetran(getRto());

                    if(origSender._seqNo==origSender._drStableSeqNo)
                        return IGNORE;
                    // A partial ack during recovery (below _fastRecover) shrinks the window and
                    // bitmap position by the packets just acked, and ffSend resends at the next
                    // hole. Example: _fastStable 100, ackno 104 and _cwnd 13 leave _cwnd at 9 and
                    // _bitMapPos 4 lower.
                    if(_congestionState ==FAST_RETRANSMIT) {
                        if(ackno<origSender._fastRecover) {
                            _cwnd -= ackno-origSender._fastStable;
                            origSender._bitMapPos -= ackno-origSender._fastStable;
                            if(EndPoint.debug5) {
                                Log.Message("ACWND "+_cwnd + " _fastStable"+origSender._fastStable + " origSender._ fastrecover"+origSender._fastRecover);
                            }
                            origSender._fastStable=ackno;
                            if(EndPoint.debug5) Log.Message("ACWND ");
                            return ffSend(origSender,mPack,true);
                        } else {
                            if(EndPoint.debug5) {
                                Log.Message( " stable "+ackno+" fast recover "+origSender._fastStable + " ssThresh "+origSender._fastThresh);
                            }
                            // An ack at or past the recover point ends recovery. The window takes
                            // the saved threshold in congestion avoidance, and an immediate send
                            // is requested.
                            _congestionState=CONGESTION_AVOIDANCE;
                            _cwnd=origSender._fastThresh;
                            if(EndPoint.debug5) Log.Message("BCWND "+_cwnd);
                            origSender._forceSend = true;
                        }
                    }
                    return NEED_RETRAN;
                }
            }
            return IGNORE;
        }

        /// <summary>
        /// Decides where the next send starts during duplicates or fast recovery. By default it
        /// continues at snd_max. It inflates the window by one, or by two for a DATA_FACK2 packet,
        /// and always requests an immediate send.
        /// </summary>
        public uint ffSend( Receiver origSender,
                CyviLixPacket mPack,
                bool gotNext) {
            uint stableSeqNo=mPack._lastStableSeqNo;
            origSender._lastSentSeqNo=origSender.snd_max;
            if((mPack._flags&CyviLixPacket.MASK)==CyviLixPacket.DATA_FACK2)
                _cwnd++;
            // Bound for the 1/_ssThresh equ.
            _cwnd++;
            if(EndPoint.debug3) Log.Message("DCWND "+_cwnd);
            if(_skip)
                _skip=false;
            origSender._forceSend = true;
            // Every _ssThresh-th duplicate with a window above 4, except on a partial ack, rewinds
            // to the receiver's stable number; with _ssThresh 10 that happens at duplicates 10, 20
            // and so on.
            if(_dupAcks % _ssThresh== 0 && _cwnd > 4 && !gotNext) {
                if(EndPoint.debug3) {
                    Log.Message("Starting over: _ssThre " +_ssThresh+ " dupacks "+ _dupAcks);
                }
                origSender._lastSentSeqNo=stableSeqNo;
                return NEED_RETRAN;
            } else {
                // Otherwise the receiver's bitmap is read from origSender._bitMapPos onward. C#
                // reduces a uint shift count modulo 32.
                uint bitMap=(mPack._bitMap>> (int)(origSender._bitMapPos));

                if(EndPoint.debug3) {
                    Log.Message( "LastSent " + origSender._lastSentSeqNo +
                            "Last Stable "+stableSeqNo +
                            " BitMap "+mPack._bitMap+
                            " rs bitmap "+bitMap+" max seqno "+origSender.snd_max);
                }
                // Scans for the first clear bit. Example: bitmap 0b1011 at position 0 finds bit 2
                // clear, so _bitMapPos becomes 3 and the resend starts at the stable number plus
                // 3. If the remaining bits run out to zero, the position advances by the bits
                // passed and sending continues at snd_max.
                if(bitMap!=0) {
                    for(uint j=0;j<32;j++) {
                        if(bitMap==0){
                            origSender._bitMapPos +=j;
                            break;
                        }else if((1&bitMap)==0) {
                            origSender._bitMapPos += j+1;
                            if(EndPoint.debug5) {
                                Log.Message("Found pos "+ j+ " bitmap "+bitMap+ " bit pos "+origSender._bitMapPos);
                            }
                            origSender._lastSentSeqNo=stableSeqNo+origSender._bitMapPos;
                            if(EndPoint.debug3)
                                Log.Message( "LastSent2 " + origSender._lastSentSeqNo +
                                        "Last Stable "+stableSeqNo +
                                        " BitMap "+mPack._bitMap+
                                        " max seqno "+origSender.snd_max);
                            _skip=true;
                            return NEED_RETRAN;
                        }
                        bitMap>>=1;
                    }

                }
                if(EndPoint.debug3) {
                    Log.Message(
                            "LastSent3 " + origSender._lastSentSeqNo +
                            "Last Stable "+stableSeqNo +
                            " BitMap "+mPack._bitMap+
                            " max seqno "+origSender.snd_max);
                }
                _skip=true;
                return NEED_RETRAN;
            }
        }
        /// <summary>
        /// Gives a receiver the lowest free position bit under this sender, then republishes the
        /// masks. It returns false when the master map is full or the next free bit exceeds
        /// MAX_CHILDREN_BOOL. A receiver that already has a position gets true at once, so repeat
        /// calls never take a second bit.
        /// </summary>
        public bool setPosition(uint ttl,Receiver receiver) {
            int i;
            lock (_drSync) {
                if(_masterPositionBitMap == uint.MaxValue)
                    return false;

                if(receiver._positionBitMap !=0) {
                    return true;
                }

                for (i=0; i<32; i++)
                    if( (_masterPositionBitMap & (1<<i)) == 0 ) {
                        // Can't have an overshoot.
                        if( (uint)(1<<i) > MAX_CHILDREN_BOOL )
                            return false;
                        // Example: master 0b0011 gives this receiver 0b0100, and the master
                        // becomes 0b0111.
                        receiver._positionBitMap = (uint)(1<<i);
                        _masterPositionBitMap |= (uint)(1<<i);
                        // replay the bit maps again to the receivers.
                        updateMasterBitMaps();
                        return true;
                    }
                return false;
            }
        }
        /// <summary>
        /// Gives a receiver a new path position, without the MAX_CHILDREN_BOOL cap. It refuses a
        /// full map, a receiver already flagged as a new path receiver, and one whose current
        /// position is already among the master's bits above bit 0.
        /// </summary>
        public bool setNewPathPositionForReceiver(uint ttl,Receiver receiver)
        {
            uint childBits;
            int i;

            lock (_drSync) {
                if(_masterPositionBitMap == uint.MaxValue)
                    return false;
                if(receiver._isNewPathReceiver)
                {
                    if(EndPoint.debug4)
                        Log.Message( "Ignoring "+ receiver._id +
                                " since there is already a newPathReceiver");
                    return false;
                }

                childBits = _masterPositionBitMap;
                childBits = ((childBits>>1)<<1);

                if( ( (receiver._positionBitMap  & childBits) == receiver._positionBitMap) && receiver._positionBitMap !=0 )
                {
                    if(EndPoint.debug4)
                        Log.Message( "Ignoring "+ receiver._id + " since its already a child");
                    return false;
                }

                for (i=0; i<32; i++)
                    if( (_masterPositionBitMap & (1<<i) ) == 0 ) {
                        // A receiver at position 1 is skipped for every free bit, so for such a
                        // receiver the loop ends with false.
                        if(receiver._positionBitMap ==1)
                        {
                            continue;
                        }
                        // The bit goes into this sender's master, into the master of the receiver
                        // entry for this sender's own id, and into _newPathPositionBitMap. Other
                        // receivers' masks change only on the next updateMasterBitMaps run.
                        receiver._positionBitMap = (uint)(1<<i);
                        _masterPositionBitMap |= (uint)(1<<i);
                        Receiver self = _endPoint.lookupReceiver(_id);
                        if(EndPoint.debug4)
                            Log.Message( " sender mp "+_masterPositionBitMap + " self mp " + self._masterPositionBitMap +
                                    " self " + self._id + " receiver's position "+ receiver._positionBitMap);
                        self._masterPositionBitMap |=  receiver._positionBitMap;
                        _newPathPositionBitMap |= receiver._positionBitMap;
                        receiver._isNewPathReceiver = true;
                        if(EndPoint.debug5)
                            Log.Message( "Newpath map "+self._masterPositionBitMap +
                                    " self " + self._id + " receiver's position "+
                                    receiver._positionBitMap);
                        return true;
                    }
                return false;
            }
        }

        /**
         * @brief updateMasterBitMaps given the masterPositionBitMap, this rolls over the bitmap to each
         * downstream and upstream nodes.
         */
        public void updateMasterBitMaps() {

            Receiver acknowledgingReceiver;
            Receiver selfOrUpStream = null;
            // _drSync is taken first, then the receiver list's SyncRoot, so the list cannot change
            // during the pass. The entry for this sender's own id gets the master without bit 0.
            // Every other receiver gets the master minus its own bit, minus the new path bits, and
            // minus the ack master's bit when the ack master is another node.
            lock (_drSync) {
                lock (_endPoint._receiverList.SyncRoot) {

                    if(_ackMasterID!=0)
                        selfOrUpStream=_endPoint.lookupReceiver(_ackMasterID);
                    try{
                        foreach(DictionaryEntry dEntry in _endPoint._receiverList)
                        {
                            acknowledgingReceiver  = (Receiver)dEntry.Value;

                            if(EndPoint.debug4)
                                Log.Message( "for receiver "+acknowledgingReceiver._id+"position : "+ acknowledgingReceiver._positionBitMap +
                                        " MBM " + acknowledgingReceiver._masterPositionBitMap + " SMBM "+ _masterPositionBitMap);

                            if(acknowledgingReceiver._id==_id ) {
                                acknowledgingReceiver._masterPositionBitMap = (_masterPositionBitMap>>1) << 1 ;
                                if(EndPoint.debug4)
                                    Log.Message("Position for self: "+
                                            acknowledgingReceiver._positionBitMap+"MBM for self "+
                                            acknowledgingReceiver._masterPositionBitMap);
                            }
                            else
                            {
                                // Example: master 0b1111, new path 0b1000 and a receiver at 0b0010
                                // give 0b0101; an ack master at 0b0100 then leaves 0b0001.
                                acknowledgingReceiver._masterPositionBitMap = (
                                        _masterPositionBitMap &
                                        ~acknowledgingReceiver._positionBitMap );

                                acknowledgingReceiver._masterPositionBitMap =
                                    (   acknowledgingReceiver._masterPositionBitMap &
                                        ~_newPathPositionBitMap );

                                if(EndPoint.debug4)
                                    Log.Message( " Receiver adjusted: MPBM for receiver " +
                                            acknowledgingReceiver._id+ " is "+
                                            acknowledgingReceiver._masterPositionBitMap +
                                            " newpathPosbm " + _newPathPositionBitMap);


                                if(_ackMasterID!=getID() && _ackMasterID!=0) {
                                    selfOrUpStream=_endPoint.lookupReceiver(_ackMasterID);
                                    acknowledgingReceiver._masterPositionBitMap &=
                                        ~selfOrUpStream._positionBitMap;
                                }
                            }
                            if(EndPoint.debug4) {
                                Log.Message("Receiver: "+acknowledgingReceiver.getID()+" MBM "+acknowledgingReceiver._masterPositionBitMap+" MASTERBM "+_masterPositionBitMap);
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        // Any failure during the pass is rethrown as CyviLixRMException, carrying
                        // the original exception text.
                        throw new CyviLixRMException("Exception while retransmitting. cyviLix ErrorCode: SE1001 "+e.ToString());

                    }
                }
            }
        }

        /**
         * @brief resetSeq        Wraps the max seq number back to 0 once it reaches MAX_SEQ.
         */
        public void resetSeq() {
            // Wraps only when the next number would be exactly MAX_SEQ, so 2147483646 becomes 0.
            if( _maxSeqNo+1 == MAX_SEQ )
                 _maxSeqNo = 0;
        }

        public string dumpState() {
            // Exact comparisons, so a _state holding two flags at once, such as SESSION_OPEN with
            // AM_BOUND (20), gives an empty string.
            if( _state==UNINITIALIZED )
                return "UNINITIALIZED";
            else if( _state==DONE )
                return "DONE";
            else if(_state==SESSION_OPEN)
                return "SESSION_OPEN";
            else if(_state==SESSION_CLOSED )
                return "SESSION_CLOSED";
            else if(_state==AM_BOUND)
                return "AM_BOUND";
            else if(_state==SELECTED_PARENT)
                return "SELECTED_PARENT";
            else if(_state==PARENT_DONE)
                return "PARENT_DONE";
            else
                return string.Empty;
        }
    }
}
