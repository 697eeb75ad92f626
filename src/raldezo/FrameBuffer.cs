/*
 * Keeps an array of FrameBitmap slots, each guarded by its own ReaderWriterLock, plus a render
 * index that names the slot readers should use. InitFrameBuffer must run first to build the locks
 * and bitmaps. UpdateFrameBuffer writes into the slot after the render index and then publishes
 * it. GetFrameBitmap and GetFrameBuffer read the current slot's handle or memory pointer under a
 * read lock. Lock timeouts and other exceptions are logged to the console, and the getters then
 * return IntPtr.Zero.
 */
using Microsoft.Win32;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using IXSALIA.raldezo;

namespace IXSALIA.raldezo
{
    public class FrameBuffer
    {
        private int bitmapCount;
        private FrameBitmap[] bitmaps;
        private ReaderWriterLock[] myLock;

        /// <summary>
        /// Index of the slot readers use. It starts at 0 and changes only after UpdateBitmap
        /// returns without throwing, so readers never switch to a slot whose update failed.
        /// </summary>
        private int bitmapRender;
        public int BitmapRender
        {
            get { return bitmapRender; }
        }

        public IntPtr GetFrameBitmap()
        {
            IntPtr renderBitmap = IntPtr.Zero;
            // The index is copied once so that the same slot is locked, read and released even if
            // an update moves bitmapRender in the meantime.
            int current = bitmapRender;

            try
            {
                // Waits at most 10 ms. On timeout, ReaderWriterLock throws, the catch logs it, and
                // IntPtr.Zero is returned.
                myLock[current].AcquireReaderLock(10);

                FrameBitmap fb = bitmaps[current];
                if (fb != null)
                {
                    renderBitmap = fb.HBITMAP;
                }
                else
                {
                    Console.WriteLine("Error Bitmap");
                }
            }
            catch (Exception e1)
            {
                Console.WriteLine(e1.ToString());
            }
            finally
            {
                // Checked because the acquire may have timed out, and releasing a lock that is not
                // held would throw.
                if (myLock[current].IsReaderLockHeld)
                {
                    myLock[current].ReleaseReaderLock();
                }
            }

            return renderBitmap;
        }

        public IntPtr GetFrameBuffer()
        {
            IntPtr renderBuffer = IntPtr.Zero;
            int current = bitmapRender;
            try
            {
                myLock[current].AcquireReaderLock(10);

                FrameBitmap fb = bitmaps[current];
                if (fb != null)
                {
                    renderBuffer = fb.MemBuf;
                }
                else
                {
                    Console.WriteLine("Error Bitmap");
                }
            }
            catch (Exception e1)
            {
                Console.WriteLine(e1.ToString());
            }
            finally
            {
                if (myLock[current].IsReaderLockHeld)
                {
                    myLock[current].ReleaseReaderLock();
                }
            }

            return renderBuffer;
        }

        public int InitFrameBuffer(int width, int height, IntPtr hwnd, int count)
        {
            // bitmapCount is fixed at 1 here, so UpdateFrameBuffer writes into the same slot that
            // readers lock.
            bitmapCount = 1;
            myLock = new ReaderWriterLock[2];
            for (int i = 0; i < bitmapCount; i++)
            {
                myLock[i] = new ReaderWriterLock();
            }

            bitmaps = new FrameBitmap[bitmapCount]; 
            for (int i = 0; i < bitmapCount; i++)
            {
                bitmaps[i] = new FrameBitmap();
                bitmaps[i].InitBitmap(width, height, hwnd);
            }

            return 0;
        }

        public void UpdateFrameBuffer(IntPtr buf, Int32 size, int x, int y, int width, int height)
        {
            // Next slot with wrap-around. With bitmapCount 1, bitmapRender 0 becomes 1, fails the
            // bound check and wraps to 0, so the single slot is reused on every update.
            int current = bitmapRender;
            current++;
            if (current >= bitmapCount)
            {
                current = 0;
            }

            try
            {
                // The writer waits up to 100 ms for readers of this slot to release it. A timeout
                // throws into the catch, and bitmapRender is left unchanged.
                myLock[current].AcquireWriterLock(100);
                bitmaps[current].UpdateBitmap(buf, size, x, y, width, height);
                bitmapRender = current;
            }
            catch (Exception e1)
            {
                Console.WriteLine(e1.ToString());
            }
            finally
            {
                if (myLock[current].IsWriterLockHeld)
                {
                    myLock[current].ReleaseWriterLock();
                }
            }
        }

        public void ReleaseFrameBuffer()
        {
            for (int i = 0; i < bitmapCount; i++)
            {
                bitmaps[i].ReleaseBitmap();
            }
            // After this, getters and updates fail inside their try blocks and log an exception
            // instead of touching the released bitmaps.
            bitmaps = null;
        }
    }
}
