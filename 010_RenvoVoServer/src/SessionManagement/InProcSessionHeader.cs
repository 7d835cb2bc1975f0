/*
 * Defines the data contract for the header that carries session identity, the user and context
 * objects into in-process service calls. Because Contexts holds values typed as object, the
 * serializer needs their concrete types, which GetKnownTypes supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GalraNo.iFX.Contract;
using RenvoVo.Server.Security;

namespace RenvoVo.Server.SessionManagement
{
    [DataContract(Namespace = "RenvoVo.Server.SessionManager", Name = "InProcSessionHeader")]
    [KnownType("GetKnownTypes")]
    public class InProcSessionHeader
    {
        private static Type[] GetKnownTypes()
        {
            // Keeps the first type for each full name, so a list of A, B, A yields A, B.
            return (from kt in HeaderHelpers.ContextKnownTypes
                    group kt by kt.FullName
                    into grp
                    select grp.First()).ToArray();
        }

        [DataMember] public string EnterpriseId { get; set; }
        [DataMember] public string PracticeId { get; set; }
        [DataMember] public int UserId { get; set; }
        [DataMember] public SourceApplication ProductId { get; set; }
        [DataMember] public string TimeZone { get; set; }
        
        [DataMember] public User User { get; set; }

        [DataMember] public string SessionId { get; set; }
        [DataMember] public Dictionary<string, object> Contexts { get; set; }
    }
}
