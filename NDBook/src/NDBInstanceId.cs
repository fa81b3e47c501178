using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// 	Prototype of the instance id which is responsibl for resolving of
//	a deep tree structure of a book
//	All objects has a runtime id which matches among different instances 
[Serializable]
public class NDBInstanceId {
    [NonSerialized]
    Guid[] m_ids;                                           // prepresents a path as an array of runtime object id
    public string encodedPath = string.Empty ;              // actually m_ids array encoded as a string
    [NonSerialized]
    int m_up_levels = -1;									// Upper levels on which common parent object is

    public NDBInstanceId() {}

    public NDBInstanceId( string p_encoded_path ) {
        encodedPath = p_encoded_path;
    }

    // Create an instance id which matches a path to p_ref_object relative to p_owner_object
    public NDBInstanceId(NDBObject p_context_object, NDBObject p_ref_object) {
        // Returns a list of a path from specified amount to toptest ancestor object
        Func<NDBObject, List<NDBObject>> getRefTraceToTop = (NDBObject ndbObj) => {
            var path = new List<NDBObject>();
            {
                NDBObject node = ndbObj; 
                while (node != null) {
                    path.Add( node );
                    node = node.ParentInstance == null ? null : node.ParentInstance.GetComponent<NDBObject>();
                }
            }

            return path;
        };

        // References to objects
        var refPath = getRefTraceToTop( p_ref_object );
        m_up_levels = 0;

        // Context path
        var contextPath = getRefTraceToTop( p_context_object );

        // Find a matching in hierarchy 
        int refIndex = 0;
        int foundIndex = -1;
        while( refIndex < refPath.Count ) {
            // Finds the nearest ancestor of the referenced object that is also on the context
            // object's parent chain.
            foundIndex = contextPath.FindIndex( ( obj ) => obj == refPath[ refIndex ] );
            if( foundIndex >= 0 ) {
                break;
            }

            ++refIndex;
        }

        if( foundIndex < 0 ) {
            // Thrown when the two objects share no ancestor.
            throw new Exception( string.Format( "Can't initialize NDBInstanceId of [{0}] for context [{1}]", p_ref_object.gameObject, p_context_object.gameObject ) );
        }

        // Number of traversions up in outside world
        m_up_levels = foundIndex;

        // Trim an irrelevant part of a ref path
        refPath.RemoveRange( refIndex, refPath.Count - refIndex );
        refPath.Reverse();

        // Generate the path
        m_ids = new Guid[ refPath.Count ];
        for( int i = 0; i < refPath.Count; ++i ) {
            m_ids[ i ] = refPath[ i ].RuntimeId;
        }

        // Update serialized data
        encodedPath = GetEncodededPath();
    }

    // Resolves an instance relative to specified parent p_context_object
    public NDBObject Resolve(NDBObject p_context_object) {
        // Lazily decodes after deserialization, since only encodedPath is serialized.
        if( m_up_levels < 0 ||  m_ids == null ) {
            // Restore from encoded path
            Decode();
        }

        // Go up 
        NDBObject upTracer = p_context_object;
        for( int i = 0; i < m_up_levels; ++i ) {
            // Fails when the context object has fewer ancestors than the stored level count.
            Inv.Ensure( upTracer.ParentInstance != null );
            upTracer = upTracer.ParentInstance.GetComponent<NDBObject>();
        } 

        // Propogate down
        NDBObject tracer = upTracer;
        foreach( var id in m_ids ) {
            tracer = tracer.GetChild( id ).NotNull().GetComponent<NDBObject>();
        }

        return tracer;
    }

    public string GetEncodededPath() {
        // Path id in prototype of format "8:1A2BD123-12AB-0000-0000-ABCDEF000123;1A2BD123-12AB-0000-0000-123456000ABC"
        var builder = new StringBuilder(string.Format("{0}:", m_up_levels));
        for (int i = 0; i < m_ids.Length; ++i) {
            if (i != m_ids.Length - 1) {
                builder.AppendFormat("{0};", m_ids[i]);
            }
            else {
                builder.Append(m_ids[i].ToString());
            }
        }
        return builder.ToString();
    }

    // Restores a path from encoded path string
    void Decode() {
        string[] path_info = encodedPath.Split( ':' );

        // Throws if the string lacks a numeric prefix before the colon.
        m_up_levels = int.Parse( path_info[ 0 ] );

        // A path to the context object itself or to an ancestor has no ids after the colon.
        string[] uids = path_info[ 1 ].Split( new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
        m_ids = new Guid[ uids.Length ];

        for (int u = 0; u < uids.Length; ++u ) {
            m_ids[ u ] = new Guid( uids[ u ] );
        }
    }
}
