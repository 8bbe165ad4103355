/*
 * Small unsafe helpers over raw memory: sized allocation with overflow checks, loops that visit
 * each element of a pointer range, guarded 4-byte stores through a target pointer, byte and char
 * moves, reads of fields at fixed offsets, and GCHandle slots that link a native structure to
 * managed FlowInstance, MappingInstance, XMLTreeInstance and ValidateMessage objects. Many methods
 * just return their argument, read or write one 32-bit field, or forward to another helper such as
 * bib, cph, ark or bop with fixed arguments. The growth helpers bmn and bmw use the same
 * three-word layout that bmj/bms zero and bml/bmm and bmu/bmv read: a start pointer at offset 0, a
 * current end at offset 4 and a limit at offset 8. A GCHandle slot must be created (bmo, bmx, bnb,
 * bne) before its Target is read or set, and it holds 0 after it is freed.
 */
using System;
using System.Runtime.InteropServices;
using BELLERIA.Runtime;

internal partial class Module1
{
    /// <summary>
    /// Gets a node pointer from bez, then passes bfa the address 16 bytes into that node together
    /// with the node itself. The caller's s is filled by bfa and returned unchanged as the result,
    /// so s must point to writable storage.
    /// </summary>
    internal static unsafe std.gq* bdn(std.gp* e, std.gq* s, std.br _Where, std.piecewise_construct_t* t, std.sz* @as, std.eh* by) {
        std.kw* @do = bez((std.it*)e, t, @as, by);
        bfa(e, s, _Where, (std.hu*)((nint)@do + 16), @do);
        return s;
    }
    /// <summary>
    /// When _Ptr is null nothing is written. Otherwise 4 bytes are copied from s into the slot _Ptr
    /// points to. The flag is set only after the copy, so the finally block calls delete only if
    /// the copy did not complete. The null path sets the flag before returning for the same reason.
    /// </summary>
    internal static unsafe void bdp(std.ja* e, sbyte** _Ptr, sbyte** s) {
        sbyte** t = _Ptr;
        bool @as = false;
        try {
            if (_Ptr == null) { @as = true; return; }
            *(int*)_Ptr = *(int*)s;
            @as = true;
        }
        finally { if (!@as) { delete((void*)t, (void*)_Ptr); } }
    }
    internal static unsafe void bdq(std.ja* e, sbyte** _Ptr) {}
    internal static unsafe sbyte* bdr(sbyte* _Val)=> _Val;
    /// <summary>
    /// Calls bib(element, 0) on each 4-byte element in [_First, _Last). An empty range (_First ==
    /// _Last) makes no call. The distance must be a multiple of 4, because the loop stops only when
    /// the pointer lands exactly on _Last.
    /// </summary>
    internal static unsafe void bds(std.gw* _First, std.gw* _Last, std.pg* _Al) {
        std.gw* e = _First;
        if ((nint)_First != (nint)_Last) {
            do { bib(e, 0u); e = (std.gw*)((nint)e + 4); } while ((nint)e != (nint)_Last);
        }
    }
    /// <summary>
    /// Same walk as bds with a 4-byte stride, calling bic(element, 0) on each element. Equal bounds
    /// mean no calls.
    /// </summary>
    internal static unsafe void bdt(std.gy* _First, std.gy* _Last, std.pk* _Al) {
        std.gy* e = _First;
        if ((nint)_First != (nint)_Last) {
            do { bic(e, 0u); e = (std.gy*)((nint)e + 4); } while ((nint)e != (nint)_Last);
        }
    }
    internal static unsafe std.hu* bdv(std.hu* _Val)=> _Val;
    internal static unsafe void bdw(sbyte* _First,sbyte*_Last,std.ja*_Al){}
    /// <summary>
    /// Visits 20-byte DBM_SA records from _First up to _Last and calls cph on each one. For
    /// example, a 60-byte range makes three cph calls, at offsets 0, 20 and 40. The range length
    /// must be a multiple of 20.
    /// </summary>
    internal static unsafe void bdx(DBM_SA* _First,DBM_SA*_Last,std.oo*_Al){var e = _First; if ((nint)_First != (nint)_Last) {do {cph(e);e=(DBM_SA*)((nint)e+20);} while ((nint)e!=(nint)_Last);}}
    internal static unsafe EVBETIXString* bdy(std.hu* _Val)=> (EVBETIXString*)_Val;
    internal static unsafe std.kw** bdz(std.kw** _Val)=> _Val;
    internal static unsafe void bea(std.qm*e,std.kw**_Ptr){}
    /// <summary>
    /// Calls bif(element, 0) on each 4-byte element of [_First, _Last). Nothing runs on an empty
    /// range.
    /// </summary>
    internal static unsafe void beb(std.hm* _First, std.hm* _Last, std.ml* _Al) {
        std.hm* e = _First;
        if ((nint)_First != (nint)_Last) {
            do { bif(e, 0u); e = (std.hm*)((nint)e + 4); } while ((nint)e != (nint)_Last);
        }
    }
    internal static unsafe std.px** bec(std.px** _Val)=> _Val;
    internal static unsafe void bed(std.qx*e,std.px**_Ptr){}
    /// <summary>
    /// Exchanges the single bytes at _Left and _Right, using e as the temporary. Passing the same
    /// pointer twice leaves the byte as it was.
    /// </summary>
    internal static unsafe void bee(sbyte* _Left, sbyte* _Right) {
        sbyte e = *_Left;
        *_Left = *_Right;
        *_Right = e;
    }
    /// <summary>
    /// Allocates _Count elements of 8 bytes each. 536870911 is the largest count whose size fits in
    /// 32 bits (536870911 × 8 = 4294967288), so a larger count calls cpr and returns null instead
    /// of wrapping. A zero count skips allocation and returns null.
    /// </summary>
    internal static unsafe std.lm* beg(uint _Count, std.lm* __unnamed001) {
        void* e = default;
        if (_Count != 0u && (536870911u < _Count || null == (e = @new(_Count * 8u)))) { cpr(); return default; }
        return (std.lm*)e;
    }
    internal static unsafe std.sd* beh(std.sd* _Val)=> _Val;
    /// <summary>
    /// Reads the uint at offset 8 of _Ptr and hands it to ark only when it is nonzero. The
    /// allocator argument e is not used.
    /// </summary>
    internal static unsafe void bei(std.qx* e, std.sd* _Ptr) {
        uint s = *(uint*)((nint)_Ptr + 8);
        if (s != 0u) { ark(s); }
    }
    internal static unsafe sbyte* bej(uint _Count, sbyte* __unnamed001) {
        void* e = default;
        if (_Count != 0u && (uint.MaxValue < _Count || null == (e = @new(_Count)))) { cpr(); return default; }
        return (sbyte*)e;
    }
    /// <summary>
    /// Same guarded 4-byte store as bdp, here for std.kw** slots.
    /// </summary>
    internal static unsafe void bek(std.qm* e, std.kw** _Ptr, std.kw** s) {
        std.kw** t = _Ptr;
        bool @as = false;
        try {
            if (_Ptr == null) { @as = true; return; }
            *(int*)_Ptr = *(int*)s;
            @as = true;
        }
        finally { if (!@as) { delete((void*)t, (void*)_Ptr); } }
    }
    /// <summary>
    /// Same guarded 4-byte store as bdp, here for std.px** slots.
    /// </summary>
    internal static unsafe void bel(std.qx* e, std.px** _Ptr, std.px** s) {
        std.px** t = _Ptr;
        bool @as = false;
        try {
            if (_Ptr == null) { @as = true; return; }
            *(int*)_Ptr = *(int*)s;
            @as = true;
        }
        finally { if (!@as) { delete((void*)t, (void*)_Ptr); } }
    }
    /// <summary>
    /// 24-byte elements: 178956970 × 24 = 4294967280 still fits in 32 bits, and 178956971 × 24
    /// would not, so counts above the limit call cpr and return null. bhc, bhf, bhh and bhi return
    /// this same limit.
    /// </summary>
    internal static unsafe std.kw* bem(uint _Count, std.kw* __unnamed001) {
        void* e = default;
        if (_Count != 0u && (178956970u < _Count || null == (e = @new(_Count * 24u)))) { cpr(); return default; }
        return (std.kw*)e;
    }
    /// <summary>
    /// 28-byte elements: 153391689 × 28 = 4294967292 is the largest size below the 32-bit bound.
    /// Larger counts and allocation failures call cpr and return null.
    /// </summary>
    internal static unsafe std.px* ben(uint _Count, std.px* __unnamed001) {
        void* e = default;
        if (_Count != 0u && (153391689u < _Count || null == (e = @new(_Count * 28u)))) { cpr(); return default; }
        return (std.px*)e;
    }
    /// <summary>
    /// Stores the low 32 bits of the _This_arg pointer into the first field of e and returns e. biw
    /// reads that first field back as a pointer.
    /// </summary>
    internal static unsafe std.sz* ber(std.sz* e, EVBETIXString* _This_arg) { *(int*)e = (int)(nint)_This_arg; return e; }
    internal static unsafe EVBETIXString* bev(EVBETIXString* _Arg)=> _Arg;
    internal static unsafe std.piecewise_construct_t* bew(std.piecewise_construct_t* _Arg)=> _Arg;
    internal static unsafe std.sz* bex(std.sz* _Arg)=> _Arg;
    internal static unsafe std.eh* bey(std.eh* _Arg)=> _Arg;
    /// <summary>
    /// Returns a default tag value that carries no data. Only its type differs from the scalar tag.
    /// </summary>
    internal static unsafe std._Nonscalar_ptr_iterator_tag bfc(std.lm* A_0, std.lm* A_1) => default;
    internal static unsafe sbyte** bfd(sbyte** _Arg)=> _Arg;
    /// <summary>
    /// Same guarded 4-byte store as bdp, reached through a std.iy* allocator.
    /// </summary>
    internal static unsafe void bfe(std.iy* _Al, sbyte** _Ptr, sbyte** e) {
        sbyte** s = _Ptr;
        bool t = false;
        try {
            if (_Ptr == null) { t = true; return; }
            *(int*)_Ptr = *(int*)e;
            t = true;
        }
        finally { if (!t) { delete((void*)s, (void*)_Ptr); } }
    }
    internal static unsafe void bff(std.iy* _Al, sbyte** _Ptr) {}
    internal static unsafe std._Nonscalar_ptr_iterator_tag bfg(std.gw* A_0, std.gw* A_1) => default;
    /// <summary>
    /// Overload that takes an iterator tag and ignores it. It walks the range exactly like the
    /// three-argument bds, but advances _First itself instead of a copy.
    /// </summary>
    internal static unsafe void bds(std.gw* _First, std.gw* _Last, std.pg* _Al, std._Nonscalar_ptr_iterator_tag __unnamed003) {
        if ((nint)_First != (nint)_Last) {
            do { bib(_First, 0u); _First = (std.gw*)((nint)_First + 4); } while ((nint)_First != (nint)_Last);
        }
    }
    internal static unsafe std._Nonscalar_ptr_iterator_tag bfh(std.gy* A_0, std.gy* A_1) => default;
    /// <summary>
    /// Tag overload of bdt, with the same 4-byte walk calling bic on each element.
    /// </summary>
    internal static unsafe void bdt(std.gy* _First, std.gy* _Last, std.pk* _Al, std._Nonscalar_ptr_iterator_tag __unnamed003) {
        if ((nint)_First != (nint)_Last) {
            do { bic(_First, 0u); _First = (std.gy*)((nint)_First + 4); } while ((nint)_First != (nint)_Last);
        }
    }
    internal static unsafe std._Scalar_ptr_iterator_tag bfi(sbyte* A_0, sbyte* A_1) => default;
    internal static unsafe void bdw(sbyte* _First,sbyte*_Last,std.ja*_Al,std._Scalar_ptr_iterator_tag __unnamed003){}
    internal static unsafe std._Nonscalar_ptr_iterator_tag bfj(DBM_SA* A_0, DBM_SA* A_1) => default;
    /// <summary>
    /// Tag overload of bdx, with the same 20-byte walk calling cph on each record.
    /// </summary>
    internal static unsafe void bdx(DBM_SA* _First,DBM_SA*_Last,std.oo*_Al,std._Nonscalar_ptr_iterator_tag __unnamed003){var e = _First; if ((nint)_First != (nint)_Last) {do {cph(e);e=(DBM_SA*)((nint)e+20);} while ((nint)e!=(nint)_Last);}}
    internal static unsafe void bfk(std.rp* _Al, std.kw** _Ptr) {}
    internal static unsafe std._Nonscalar_ptr_iterator_tag bfl(std.hm* A_0, std.hm* A_1) => default;
    /// <summary>
    /// Tag overload of beb, calling bif on each 4-byte element until _First reaches _Last.
    /// </summary>
    internal static unsafe void beb(std.hm* _First, std.hm* _Last, std.ml* _Al, std._Nonscalar_ptr_iterator_tag __unnamed003) {
        if ((nint)_First != (nint)_Last) {
            do { bif(_First, 0u); _First = (std.hm*)((nint)_First + 4); } while ((nint)_First != (nint)_Last);
        }
    }
    internal static unsafe void bfm(std.sc* _Al, std.px** _Ptr) {}
    internal static unsafe sbyte* bfn(sbyte* _Arg)=> _Arg;
    /// <summary>
    /// Same offset-8 check as bei: ark runs only for a nonzero value.
    /// </summary>
    internal static unsafe void bfp(std.sc* _Al, std.sd* _Ptr) {
        uint e = *(uint*)((nint)_Ptr + 8);
        if (e != 0u) { ark(e); }
    }
    internal static unsafe std.kw** bfq(std.kw** _Arg)=> _Arg;
    /// <summary>
    /// Same guarded 4-byte store as bdp, for std.kw** slots reached through std.rp*.
    /// </summary>
    internal static unsafe void bfr(std.rp* _Al, std.kw** _Ptr, std.kw** e) {
        std.kw** s = _Ptr;
        bool t = false;
        try {
            if (_Ptr == null) { t = true; return; }
            *(int*)_Ptr = *(int*)e;
            t = true;
        }
        finally { if (!t) { delete((void*)s, (void*)_Ptr); } }
    }
    internal static unsafe std.px** bfs(std.px** _Arg)=> _Arg;
    /// <summary>
    /// Same guarded 4-byte store as bdp, for std.px** slots reached through std.sc*.
    /// </summary>
    internal static unsafe void bft(std.sc* _Al, std.px** _Ptr, std.px** e) {
        std.px** s = _Ptr;
        bool t = false;
        try {
            if (_Ptr == null) { t = true; return; }
            *(int*)_Ptr = *(int*)e;
            t = true;
        }
        finally { if (!t) { delete((void*)s, (void*)_Ptr); } }
    }
    /// <summary>
    /// Writes the low 32 bits of _Arg into the first field of e and returns e.
    /// </summary>
    internal static unsafe std.tw* bfu(std.tw* e, EVBETIXString* _Arg) { *(int*)e = (int)(nint)_Arg; return e; }
    /// <summary>
    /// Reads the uint field at offset 4 of e.
    /// </summary>
    internal static unsafe uint bfv(std.gp* e) => *(uint*)((nint)e + 4);
    internal static unsafe void bfy(std.it* e, std.kw* _Pnode) { delete((void*)_Pnode); }
    /// <summary>
    /// Runs bgb on e viewed as std.nb*, then returns e so the call can be chained.
    /// </summary>
    internal static unsafe std.gq* bfz(std.gq* e) {
        bgb((std.nb*)e);
        return e;
    }
    /// <summary>
    /// Sets the first 32-bit field of e to zero and returns e.
    /// </summary>
    internal static unsafe std.br* azy(std.br* e) { *(int*)e = 0; return e; }
    internal static unsafe std.br* bga(std.br* e) {
        bgb((std.nb*)e);
        return e;
    }
    internal static unsafe std.nb* bbj(std.nb* e) { *(int*)e = 0; return e; }
    internal static unsafe std.hu* bgc(std.hu* _Arg) => _Arg;
    internal static unsafe std.lm* bgi(std.lm* _Src) => _Src;
    /// <summary>
    /// Supplies a default nonscalar tag and forwards everything to bho, which produces the returned
    /// pointer.
    /// </summary>
    internal static unsafe std.lm* bgj(std.lm* _First, std.lm* _Last, std.lm* _Dest, std.lp* _Al) {
        std._Nonscalar_ptr_iterator_tag _Ptrit0 = default;
        return bho(_First,_Last,_Dest,_Al,_Ptrit0);
    }
    /// <summary>
    /// Stores the low 32 bits of _Src into *_Dest and returns _Dest.
    /// </summary>
    internal static unsafe std.lm** bgk(std.lm** _Dest, std.lm* _Src) { *(int*)_Dest = (int)(nint)_Src; return _Dest; }
    /// <summary>
    /// Same guarded 4-byte store as bdp, for sbyte** slots reached through std.iy*.
    /// </summary>
    internal static unsafe void bgl(std.iy* e, sbyte** _Ptr, sbyte** s) {
        sbyte** t = _Ptr;
        bool @as = false;
        try {
            if (_Ptr == null) { @as = true; return; }
            *(int*)_Ptr = *(int*)s;
            @as = true;
        }
        finally { if (!@as) { delete((void*)t, (void*)_Ptr); } }
    }
    internal static unsafe void bgm(std.iy* e, sbyte** _Ptr) {}
    internal static unsafe void bgn(std.pg* e, std.gw* _Ptr) { bib(_Ptr, 0u); }
    internal static unsafe void bgo(std.pk* e, std.gy* _Ptr) { bic(_Ptr, 0u); }
    internal static unsafe void bgq(std.oo* e, DBM_SA* _Ptr) { cph(_Ptr); }
    internal static unsafe void bgr(std.rp* e, std.kw** _Ptr) {}
    internal static unsafe void bgs(std.ml* e, std.hm* _Ptr) { bif(_Ptr, 0u); }
    internal static unsafe void bgt(std.sc* e, std.px** _Ptr) {}
    internal static unsafe void bgv(std.sc* e, std.sd* _Ptr) {
        uint s = *(uint*)((nint)_Ptr + 8);
        if (s != 0u) { ark(s); }
    }
    internal static unsafe void bgw(std.rp* e, std.kw** _Ptr, std.kw** s) {
        std.kw** t = _Ptr;
        bool @as = false;
        try {
            if (_Ptr == null) { @as = true; return; }
            *(int*)_Ptr = *(int*)s;
            @as = true;
        }
        finally { if (!@as) { delete((void*)t, (void*)_Ptr); } }
    }
    internal static unsafe void bgx(std.sc* e, std.px** _Ptr, std.px** s) {
        std.px** t = _Ptr;
        bool @as = false;
        try {
            if (_Ptr == null) { @as = true; return; }
            *(int*)_Ptr = *(int*)s;
            @as = true;
        }
        finally { if (!@as) { delete((void*)t, (void*)_Ptr); } }
    }
    /// <summary>
    /// Runs the offset-8 ark cleanup, then frees e itself only if bit 0 of A_0 is set. For example,
    /// A_0 = 1 cleans up and deletes, while A_0 = 0 cleans up only. The pointer e is returned in
    /// both cases.
    /// </summary>
    internal static unsafe void* bgz(std.sd* e, uint A_0) {
        uint s = *(uint*)((nint)e + 8);
        if (s != 0u) { ark(s); }
        if ((A_0 & 1u) != 0u) { delete((void*)e); }
        return (void*)e;
    }
    internal static unsafe void bhb(std.sd* e) {
        uint s = *(uint*)((nint)e + 8);
        if (s != 0u) { ark(s); }
    }
    /// <summary>
    /// Returns the constant element-count limit that bem checks for its 24-byte elements.
    /// </summary>
    internal static unsafe uint bhc(std.gp* e) => 178956970u;
    /// <summary>
    /// Reads the std.lm* stored in the first field of e.
    /// </summary>
    internal static unsafe std.lm* bhd(std.bs* e) => *(std.lm**)e;
    /// <summary>
    /// Like bhb, but the value passed to ark is read from offset 4, and ark is skipped when it is
    /// zero.
    /// </summary>
    internal static unsafe void bhe(std.ue* e) {
        uint s = *(uint*)((nint)e + 4);
        if (s != 0u) { ark(s); }
    }
    internal static unsafe uint bhf(std.qm* e) => 178956970u;
    internal static unsafe void bhg(std.uk* e) {
        uint s = *(uint*)((nint)e + 4);
        if (s != 0u) { ark(s); }
    }
    internal static unsafe uint bhh(std.rp* _Al) => 178956970u;
    internal static unsafe uint bhi(std.rp* e) => 178956970u;
    /// <summary>
    /// Returns _Node as it is. The remaining arguments are not read.
    /// </summary>
    internal static unsafe std.kw* bhj(std.gp* e, std.kw* _Node, std.hu* __unnamed001) => _Node;
    internal static unsafe std.gq* bhk(std.gq* _Arg)=> _Arg;
    internal static unsafe bool* bhl(bool* _Arg)=> _Arg;
    internal static unsafe std.gq* bhm(std.gq* _Arg)=> _Arg;
    internal static unsafe std._Nonscalar_ptr_iterator_tag crd(std.lm* A_0, std.lm* A_1) => default;
    internal static unsafe void bhp(std.ld* _Al, std.gw* _Ptr) { bib(_Ptr, 0u); }
    internal static unsafe void bhq(std.lf* _Al, std.gy* _Ptr) { bic(_Ptr, 0u); }
    internal static unsafe void bhs(std.kj* _Al, DBM_SA* _Ptr) { cph(_Ptr); }
    internal static unsafe void bht(std.mj* _Al, std.hm* _Ptr) { bif(_Ptr, 0u); }
    /// <summary>
    /// Guarded construction: when _Ptr is not null, bit(_Ptr, s) fills it. If bit does not return
    /// normally, the flag stays false and the finally block calls delete on _Ptr.
    /// </summary>
    internal static unsafe void bhv(std.lp* e, std.lm* _Ptr, std.lm* s) {
        std.lm* t = _Ptr;
        bool @as = false;
        try {
            if (_Ptr == null) { @as = true; return; }
            bit(_Ptr, s);
            @as = true;
        }
        finally { if (!@as) { delete((void*)t, (void*)_Ptr); } }
    }
    internal static unsafe void bhw(std.ld* e, std.gw* _Ptr) { bib(_Ptr, 0u); }
    internal static unsafe void bhx(std.lf* e, std.gy* _Ptr) { bic(_Ptr, 0u); }
    internal static unsafe void bhz(std.kj* e, DBM_SA* _Ptr) { cph(_Ptr); }
    internal static unsafe void bia(std.mj* e, std.hm* _Ptr) { bif(_Ptr, 0u); }
    /// <summary>
    /// Calls cph on the DBM_SA record, then deletes the record only when bit 0 of A_0 is set. It
    /// returns e either way, as bgz does.
    /// </summary>
    internal static unsafe void* bie(DBM_SA* e, uint A_0) {
        cph(e);
        if ((A_0 & 1u) != 0u) { delete((void*)e); }
        return (void*)e;
    }
    internal static unsafe std.vc* bik(std.vd* e)=> (std.vc*)e;
    internal static unsafe std.ve* bim(std.vf* e)=> (std.ve*)e;
    /// <summary>
    /// Copies the first 32-bit field of _Right into e and returns e.
    /// </summary>
    internal static unsafe std.sz* bin(std.sz* e, std.sz* _Right) { *(int*)e = *(int*)_Right; return e; }
    internal static unsafe std.lm* bip(std.lm* _Arg)=> _Arg;
    /// <summary>
    /// Same guarded bit(_Ptr, e) construction as bhv, through a std.ln* allocator.
    /// </summary>
    internal static unsafe void biq(std.ln* _Al, std.lm* _Ptr, std.lm* e) {
        std.lm* s = _Ptr;
        bool t = false;
        try {
            if (_Ptr == null) { t = true; return; }
            bit(_Ptr, e);
            t = true;
        }
        finally { if (!t) { delete((void*)s, (void*)_Ptr); } }
    }
    /// <summary>
    /// Identical in effect to biq. The value to build from is named _Val here.
    /// </summary>
    internal static unsafe void bir(std.ln* e, std.lm* _Ptr, std.lm* _Val) {
        std.lm* s = _Ptr;
        bool t = false;
        try {
            if (_Ptr == null) { t = true; return; }
            bit(_Ptr, _Val);
            t = true;
        }
        finally { if (!t) { delete((void*)s, (void*)_Ptr); } }
    }
    internal static unsafe std.eh* bis(std.sz* e)=> (std.eh*)e;
    internal static unsafe std.sz* biv(std.sz* _Arg)=> _Arg;
    /// <summary>
    /// Reads back the pointer stored in the first field of the tuple, the field that ber writes.
    /// </summary>
    internal static unsafe EVBETIXString* biw(std.sz* _Tuple) => *(EVBETIXString**)_Tuple;
    /// <summary>
    /// Moves _N chars. The byte count is shifted left once because each char is two bytes, so _N =
    /// 5 moves 10 bytes.
    /// </summary>
    internal static unsafe char* wmemmove(char* _S1, char* _S2, uint _N) => (char*)memmove(_S1, _S2, _N << 1);
    /// <summary>
    /// Same move as wmemmove, but a zero _Count returns _First1 without calling memmove. For
    /// example, _Count = 3 moves 6 bytes and returns memmove's result.
    /// </summary>
    internal static unsafe char* biy(char* _First1, char* _First2, uint _Count) {
        char* e;
        if (_Count == 0u) { e = _First1; } else { e = (char*)memmove(_First1, _First2, _Count << 1); }
        return e;
    }
    /// <summary>
    /// Copies one 16-bit char from _Right to _Left.
    /// </summary>
    internal static unsafe void biz(char* _Left, char* _Right) => *(ushort*)_Left = *(ushort*)_Right;
    /// <summary>
    /// Reads the int at offset 0 of the string data.
    /// </summary>
    internal static unsafe int bja(EVBETIXStringData* e) => *(int*)e;
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bjb(EVBETIXStringData* e) => *(int*)((nint)e + 12) != 0;
    /// <summary>
    /// The character array starts 16 bytes in, right after the header fields that bja and bjb read.
    /// </summary>
    internal static unsafe char* cqy(EVBETIXStringData* e) => (char*)((nint)e + 16);
    /// <summary>
    /// Reads the char pointer held in the first field of the string.
    /// </summary>
    internal static unsafe char* bjd(EVBETIXString* e) => *(char**)e;
    /// <summary>
    /// cqb decides between the two setters, atp and cqc. Only the character pointer held in str is
    /// passed on, not the EVBETIXString itself.
    /// </summary>
    internal static unsafe void bje(EVBETIXString* e, EVBETIXString* str) {
        char* s = *(char**)str;
        if (!cqb(e)) { atp(e, s); } else { cqc(e, s); }
    }
    /// <summary>
    /// Overload that takes the char pointer directly and makes the same cqb-based choice between
    /// atp and cqc.
    /// </summary>
    internal static unsafe void bje(EVBETIXString* e, char* str) {
        if (!cqb(e)) { atp(e, str); } else { cqc(e, str); }
    }
    /// <summary>
    /// Returns e. A_0 is ignored.
    /// </summary>
    internal static unsafe IB1EFMClient* bjt(IB1EFMClient* e, IB1EFMClient* A_0) => e;
    /// <summary>
    /// The vector at offset 8 of a FlowInstance is the one that bmj, bml, bmm and bmn work on.
    /// </summary>
    internal static unsafe std.zd* bkb(B1EFMClientImpl.FlowInstance* e) => (std.zd*)((nint)e + 8);
    /// <summary>
    /// The vector at offset 20 of a MappingInstance is the one that bms, bmu, bmv and bmw work on.
    /// </summary>
    internal static unsafe std.ze* bki(B1EFMClientImpl.MappingInstance* e) => (std.ze*)((nint)e + 20);
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bkr(B1EFMClientImpl.TreeInstance* e) => bnd((zn*)((nint)e + 24)).IsHeavyData;
    /// <summary>
    /// Gets the managed FlowInstance from the GCHandle slot at offset 20 and passes it the language
    /// as an int.
    /// </summary>
    internal static unsafe void bln(B1EFMClientImpl.FlowInstance* e, CORE_LanguageCode language) { bmr((zk*)((nint)e + 20)).SetDisplayLanguageUsingB1Language((int)language); }
    internal static unsafe void blw(B1EFMClientImpl.TreeInstance* e) {}
    /// <summary>
    /// Zeroes the words at offsets 16 and 20 before bop runs, so bop starts from empty fields. The
    /// overload below does the same and then copies from _Right with bon.
    /// </summary>
    internal static unsafe std.eg* bma(std.eg* e) {
        *(int*)((nint)e + 16) = 0;
        *(int*)((nint)e + 20) = 0;
        bop(e, false, 0u);
        return e;
    }
    internal static unsafe std.eg* bma(std.eg* e, std.eg* _Right) {
        *(int*)((nint)e + 16) = 0;
        *(int*)((nint)e + 20) = 0;
        bop(e, false, 0u);
        bon(e, _Right);
        return e;
    }
    /// <summary>
    /// Calls bop with true and 0, where the constructors pass false.
    /// </summary>
    internal static unsafe void bmb(std.eg* e) => bop(e, true, 0u);
    /// <summary>
    /// Clears both words, then stores the result of bun(e, 0, 0) in the first word.
    /// </summary>
    internal static unsafe std.zg* bmd(std.zg* e) {
        *(int*)((nint)e + 0) = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 0) = (int)(nint)bun((std.aag*)e, 0, 0);
        return e;
    }
    internal static unsafe std.zi* bmg(std.zg* e, std.zi* s) { *(int*)s = *(int*)e; return s; }
    /// <summary>
    /// Zeroes the start, end and limit words. An empty vector has all three equal to 0.
    /// </summary>
    internal static unsafe std.zd* bmj(std.zd* e) {
        *(int*)((nint)e + 0) = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
        return e;
    }
    internal static unsafe void bmk(std.zd* e) => bpg(e);
    /// <summary>
    /// Copies the start pointer at offset 0 into s.
    /// </summary>
    internal static unsafe std.zj* bml(std.zd* e, std.zj* s) { *(int*)s = *(int*)e; return s; }
    /// <summary>
    /// Copies the current end pointer at offset 4, the word bmn advances, into s.
    /// </summary>
    internal static unsafe std.zj* bmm(std.zd* e, std.zj* s) { *(int*)s = *(int*)((nint)e + 4); return s; }
    /// <summary>
    /// Appends one 4-byte element. When _Val points inside [start, end), its index is taken first.
    /// For example, start 0x1000 and _Val 0x100C give index 3. Then, if end equals the limit at
    /// offset 8, bpf(e, 1) runs, and the value is read again at index × 4 from the start pointer as
    /// it stands after bpf. A _Val from outside the array is read directly. The end word then moves
    /// forward by 4.
    /// </summary>
    internal static unsafe void bmn(std.zd* e, IB1EFMClient.MappingInstance** _Val) {
        IB1EFMClient.MappingInstance** s = *(IB1EFMClient.MappingInstance***)((nint)e + 4);
        if ((nuint)(nint)_Val < (nuint)s && (uint)(*(int*)e) <= (nuint)(nint)_Val) {
            var Counter = (int)(((nint)_Val - *(int*)e) >> 2);
            if (s == *(IB1EFMClient.MappingInstance***)((nint)e + 8)) { bpf(e, 1u); }
            var @as = *(IB1EFMClient.MappingInstance***)((nint)e + 4);
            var by = @as;
            bool @do = false;
            try {
                if (@as != null) { *(int*)@as = *(int*)(Counter * 4 + *(int*)e); }
                @do = true;
            }
            finally { if (!@do) { delete((void*)by, (void*)@as); } }
            *(int*)((nint)e + 4) += 4;
        } else {
            if (s == *(IB1EFMClient.MappingInstance***)((nint)e + 8)) { bpf(e, 1u); }
            var @as = *(IB1EFMClient.MappingInstance***)((nint)e + 4);
            if (@as != null) { *(int*)@as = *(int*)_Val; }
            *(int*)((nint)e + 4) += 4;
        }
    }
    [System.Diagnostics.DebuggerStepThrough, System.Security.SecuritySafeCritical]
    internal static unsafe zk* bmo(zk* e) { nint s = (nint)GCHandle.Alloc((object)null); *(int*)e = (int)s; return e; }
    [System.Diagnostics.DebuggerStepThrough, System.Security.SecurityCritical]
    internal static unsafe void bmp(zk* e) { var s = (nint)*(int*)e; var t = (GCHandle)s; t.Free(); *(int*)e = 0; }
    [System.Diagnostics.DebuggerStepThrough, System.Security.SecurityCritical]
    internal static unsafe zk* bmq(zk* e, FlowInstance t) { var s = (nint)*(int*)e; var @as = (GCHandle)s; @as.Target = (object)t; return e; }
    [System.Security.SecuritySafeCritical]
    internal static unsafe FlowInstance bmr(zk* e) { var s = (nint)*(int*)e; var t = (GCHandle)s; return (FlowInstance)t.Target; }
    /// <summary>
    /// Zeroes the start, end and limit words that bmw uses.
    /// </summary>
    internal static unsafe std.ze* bms(std.ze* e) {
        *(int*)((nint)e + 0) = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
        return e;
    }
    internal static unsafe void bmt(std.ze* e) => bpn(e);
    /// <summary>
    /// Copies the start pointer of the vector into s.
    /// </summary>
    internal static unsafe std.zl* bmu(std.ze* e, std.zl* s) { *(int*)s = *(int*)e; return s; }
    /// <summary>
    /// Copies the end pointer at offset 4 into s.
    /// </summary>
    internal static unsafe std.zl* bmv(std.ze* e, std.zl* s) { *(int*)s = *(int*)((nint)e + 4); return s; }
    /// <summary>
    /// Same append as bmn for TreeInstance pointers, with bpm in place of bpf. The index of a _Val
    /// that lies inside the array is taken before bpm runs. For example, start 0x2000 and _Val
    /// 0x2008 give index 2, and the value is read again from the current start + 8.
    /// </summary>
    internal static unsafe void bmw(std.ze* e, IB1EFMClient.TreeInstance** _Val) {
        IB1EFMClient.TreeInstance** s = *(IB1EFMClient.TreeInstance***)((nint)e + 4);
        if ((nuint)(nint)_Val < (nuint)s && (uint)(*(int*)e) <= (nuint)(nint)_Val) {
            var Counter = (int)(((nint)_Val - *(int*)e) >> 2);
            if (s == *(IB1EFMClient.TreeInstance***)((nint)e + 8)) { bpm(e, 1u); }
            var @as = *(IB1EFMClient.TreeInstance***)((nint)e + 4);
            var by = @as;
            bool @do = false;
            try {
                if (@as != null) { *(int*)@as = *(int*)(Counter * 4 + *(int*)e); }
                @do = true;
            }
            finally { if (!@do) { delete((void*)by, (void*)@as); } }
            *(int*)((nint)e + 4) += 4;
        } else {
            if (s == *(IB1EFMClient.TreeInstance***)((nint)e + 8)) { bpm(e, 1u); }
            var @as = *(IB1EFMClient.TreeInstance***)((nint)e + 4);
            if (@as != null) { *(int*)@as = *(int*)_Val; }
            *(int*)((nint)e + 4) += 4;
        }
    }
    /// <summary>
    /// Allocates a GCHandle whose target is t right away, so no separate set step is needed.
    /// </summary>
    internal static unsafe zm* bmx(zm* e, MappingInstance t) { nint s = (nint)GCHandle.Alloc((object)t); *(int*)e = (int)s; return e; }
    [System.Diagnostics.DebuggerStepThrough, System.Security.SecurityCritical]
    internal static unsafe void bmy(zm* e) { var s = (nint)*(int*)e; var t = (GCHandle)s; t.Free(); *(int*)e = 0; }
    [System.Security.SecuritySafeCritical]
    internal static unsafe MappingInstance bmz(zm* e) { var s = (nint)*(int*)e; var t = (GCHandle)s; return (MappingInstance)t.Target; }
    [System.Security.SecuritySafeCritical]
    internal static unsafe MappingInstance bna(zm* e) { var s = (nint)*(int*)e; var t = (GCHandle)s; return (MappingInstance)t.Target; }
    /// <summary>
    /// Stores a new GCHandle for t in the slot that bkr later reads through bnd.
    /// </summary>
    internal static unsafe zn* bnb(zn* e, XMLTreeInstance t) { nint s = (nint)GCHandle.Alloc((object)t); *(int*)e = (int)s; return e; }
    [System.Diagnostics.DebuggerStepThrough, System.Security.SecurityCritical]
    internal static unsafe void bnc(zn* e) { var s = (nint)*(int*)e; var t = (GCHandle)s; t.Free(); *(int*)e = 0; }
    [System.Security.SecuritySafeCritical]
    internal static unsafe XMLTreeInstance bnd(zn* e) { var s = (nint)*(int*)e; var t = (GCHandle)s; return (XMLTreeInstance)t.Target; }
    /// <summary>
    /// Stores a new GCHandle for the ValidateMessage t in the slot.
    /// </summary>
    internal static unsafe zo* bne(zo* e, ValidateMessage t) { nint s = (nint)GCHandle.Alloc((object)t); *(int*)e = (int)s; return e; }
    [System.Diagnostics.DebuggerStepThrough, System.Security.SecurityCritical]
    internal static unsafe void bnf(zo* e) { var s = (nint)*(int*)e; var t = (GCHandle)s; t.Free(); *(int*)e = 0; }
}
