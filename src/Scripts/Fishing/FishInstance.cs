/*
 * Pairs a fish record with a count so it can be saved and restored. Construction adds a resource
 * reference on the record and the finalizer releases it. Read rebuilds an instance from the same
 * id-then-quantity layout that Write emits.
 */
using UnityEngine;

namespace BC
{
    public class FishInstance
    {
        public FishRecord record { get; private set; }
        public int quantity { get; set; }
        
        public FishInstance( FishRecord _fishRecord, int _quantity = 1)
        {
            record = _fishRecord;
            quantity = _quantity;

            record.AddRefResources();
        }
        
        ~FishInstance()
        {
            record.ReleaseResources();
        }

        public void Write( SaveFileWriter sfw )
        {
            sfw.WriteString( record.id );
            sfw.WriteInt( quantity );
        }

        public static FishInstance Read( SaveFileReader sfr ) {
            // Saves older than version 4 return null without reading anything. An id that no
            // longer resolves still has its quantity read, so the stream stays aligned, and the
            // method then returns null.
            if( sfr.version >= 4 ) {
                string recordId = sfr.ReadString();
                FishRecord record = FishRecord.Find( recordId );

                int quantity = sfr.ReadInt();

                if( record != null ) {
                    FishInstance itemInstance = new FishInstance( record, quantity );
                    return itemInstance;
                }
            }

            return null;
        }

        public void Reset()
        {
            quantity = 0;
        }
    }
}
