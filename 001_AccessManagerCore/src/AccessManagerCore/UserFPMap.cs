/*
 * Stores one fingerprint template for a user and fingerprint type, with a back-reference to the
 * owning UserMap. UserMap.AddorUpdateUserFP keeps at most one entry per type, fills these entries
 * with cloned arrays, and sets UserMap but not UserID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ServiceModel.DomainServices.Server;
using Iesi.Collections.Generic;

namespace AccessManagerCore
{
    public class  UserFPMap
    {
        private int _ID;
        private TERMINAL_FPTYPE _FP_Type;
        private Byte[] _FPTemplate;

        public UserFPMap()
        {
        }

        public UserFPMap(TERMINAL_FPTYPE pFPType)
        {
            _FP_Type = pFPType;
        }

        public UserFPMap(string pUserID, TERMINAL_FPTYPE pFPType)
        {
            UserID = pUserID;
            _FP_Type = pFPType;
        }

        public virtual string UserID { get; set; }

        public virtual UserMap UserMap { get; set; }
        public virtual int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }
        public virtual TERMINAL_FPTYPE FP_Type
        {
            get { return _FP_Type; }
            set { _FP_Type = value; }
        }
        public virtual Byte[] FPTemplate
        {
            get { return _FPTemplate; }
            set 
            { 
                // Keeps the caller's array itself, so later changes to that array show through
                // here.
                _FPTemplate = value;
            }
        }

    }
}
