/*
 * Sends the stored challenge to the device and returns a reply of at least 68 bytes, or null. Read
 * holds the platform security buffer lock throughout, raises the MTU, writes the challenge, polls
 * for the reply, then restores the normal MTU; GetDHR stores a challenge and reads in one call.
 */
using System;
using System.Threading.Tasks;
using Common;
using CyveZo.App.HI.Platform;
using BLE;

namespace CyveZo.App.HI.GN
{
    public class GNDHR : PlatformProperty
    {
        public GNDHR() { }

        const int ChallengeResponseSize = 68;
        const int MaxNumberOfRetries = 10;
        
        private byte[] challenge;

        public void SetChallenge(byte[] challenge)
        {
            this.challenge = challenge;
        }
        
        public async Task<byte[]> GetDHR(byte[] challenge)
        {
            this.SetChallenge(challenge);
            return await Read();
        }
        
        public override async Task<byte[]> Read()
        {
            using (await platform.SecurityBufferLock.LockAsync())
            {
                // With no challenge set, null is returned before the MTU is changed.
                if(challenge == null)
                {
                    return null;
                }
                await platform.Device.RequestMTU(BLEConstants.LargeMTU);
                await Write(challenge);

                byte[] challengeResponse = null;
                // Up to ten polls, each waiting 100 ms times the attempt number (5.5 s in all); a
                // reply longer than one byte loses its first byte, so a 69-byte read yields 68
                // bytes and ends the loop.
                for (var retryCounter = 1; (challengeResponse == null || challengeResponse.Length < ChallengeResponseSize) && retryCounter <= MaxNumberOfRetries; retryCounter++)
                {
                    await Task.Delay(100 * retryCounter);
                    var data = await InternalRead();
                    if (data != null && data.Length > 1)
                    {
                        challengeResponse = new byte[data.Length - 1];

                        Array.Copy(data, 1, challengeResponse, 0, data.Length - 1);
                    }
                }
                

                await platform.Device.RequestMTU(BLEConstants.NormalMTU);

                if(challengeResponse != null && challengeResponse.Length >= ChallengeResponseSize)
                {
                    return challengeResponse;
                }

                return null;
            }
        }
        
        public override string ToString()
        {
            return "Device History Record";
        }
    }
}
