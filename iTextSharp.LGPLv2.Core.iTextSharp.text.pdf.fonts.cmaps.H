%!PS-Adobe-3.0 Resource-CMap
%%DocumentNeededResources: ProcSet (CIDInit)
%%IncludeResource: ProcSet (CIDInit)
%%BeginResource: CMap (H)
%%Title: (H Adobe Japan1 1)
%%Version: 10.001
%%Copyright: -----------------------------------------------------------
%%Copyright: Copyright 1990-1998 Adobe Systems Incorporated.
%%Copyright: All Rights Reserved.
%%Copyright:
%%Copyright: Patents Pending
%%Copyright:
%%Copyright: NOTICE: All information contained herein is the property
%%Copyright: of Adobe Systems Incorporated.
%%Copyright:
%%Copyright: Permission is granted for redistribution of this file
%%Copyright: provided this copyright notice is maintained intact and
%%Copyright: that the contents of this file are not altered in any
%%Copyright: way from its original form.
%%Copyright:
%%Copyright: PostScript and Display PostScript are trademarks of
%%Copyright: Adobe Systems Incorporated which may be registered in
%%Copyright: certain jurisdictions.
%%Copyright: -----------------------------------------------------------
%%EndComments

/CIDInit /ProcSet findresource begin

12 dict begin

begincmap

/CIDSystemInfo 3 dict dup begin
  /Registry (Adobe) def
  /Ordering (Japan1) def
  /Supplement 1 def
end def

/CMapName /H def

/CMapVersion 10.001 def
/CMapType 1 def

/UIDOffset 280 def
/XUID [1 10 25335] def

/WMode 0 def

1 begincodespacerange
  <2121> <7E7E>
endcodespacerange

100 begincidrange
<2121> <217e>  633
<2221> <222e>  727
<223a> <2241>  741
<224a> <2250>  749
<225c> <226a>  756
<2272> <2279>  771
<227e> <227e>  779
<2330> <2339>  780
<2341> <235a>  790
<2361> <237a>  816
<2421> <2473>  842
<2521> <2576>  925
<2621> <2638> 1011
<2641> <2658> 1035
<2721> <2741> 1059
<2751> <2771> 1092
<2821> <2821> 7479
<2822> <2822> 7481
<2823> <2823> 7491
<2824> <2824> 7495
<2825> <2825> 7503
<2826> <2826> 7499
<2827> <2827> 7507
<2828> <2828> 7523
<2829> <2829> 7515
<282a> <282a> 7531
<282b> <282b> 7539
<282c> <282c> 7480
<282d> <282d> 7482
<282e> <282e> 7494
<282f> <282f> 7498
<2830> <2830> 7506
<2831> <2831> 7502
<2832> <2832> 7514
<2833> <2833> 7530
<2834> <2834> 7522
<2835> <2835> 7538
<2836> <2836> 7554
<2837> <2837> 7511
<2838> <2838> 7526
<2839> <2839> 7519
<283a> <283a> 7534
<283b> <283b> 7542
<283c> <283c> 7508
<283d> <283d> 7527
<283e> <283e> 7516
<283f> <283f> 7535
<2840> <2840> 7545
<3021> <307e> 1125
<3121> <317e> 1219
<3221> <327e> 1313
<3321> <337e> 1407
<3421> <347e> 1501
<3521> <357e> 1595
<3621> <367e> 1689
<3721> <377e> 1783
<3821> <387e> 1877
<3921> <397e> 1971
<3a21> <3a7e> 2065
<3b21> <3b7e> 2159
<3c21> <3c7e> 2253
<3d21> <3d7e> 2347
<3e21> <3e7e> 2441
<3f21> <3f7e> 2535
<4021> <407e> 2629
<4121> <417e> 2723
<4221> <427e> 2817
<4321> <437e> 2911
<4421> <447e> 3005
<4521> <457e> 3099
<4621> <467e> 3193
<4721> <477e> 3287
<4821> <487e> 3381
<4921> <497e> 3475
<4a21> <4a7e> 3569
<4b21> <4b7e> 3663
<4c21> <4c7e> 3757
<4d21> <4d7e> 3851
<4e21> <4e7e> 3945
<4f21> <4f53> 4039
<5021> <507e> 4090
<5121> <517e> 4184
<5221> <527e> 4278
<5321> <537e> 4372
<5421> <547e> 4466
<5521> <557e> 4560
<5621> <567e> 4654
<5721> <577e> 4748
<5821> <587e> 4842
<5921> <597e> 4936
<5a21> <5a7e> 5030
<5b21> <5b7e> 5124
<5c21> <5c7e> 5218
<5d21> <5d7e> 5312
<5e21> <5e7e> 5406
<5f21> <5f7e> 5500
<6021> <607e> 5594
<6121> <617e> 5688
<6221> <627e> 5782
<6321> <637e> 5876
endcidrange

18 begincidrange
<6421> <647e> 5970
<6521> <657e> 6064
<6621> <667e> 6158
<6721> <677e> 6252
<6821> <687e> 6346
<6921> <697e> 6440
<6a21> <6a7e> 6534
<6b21> <6b7e> 6628
<6c21> <6c7e> 6722
<6d21> <6d7e> 6816
<6e21> <6e7e> 6910
<6f21> <6f7e> 7004
<7021> <707e> 7098
<7121> <717e> 7192
<7221> <727e> 7286
<7321> <737e> 7380
<7421> <7424> 7474
<7425> <7426> 8284
endcidrange
endcmap
CMapName currentdict /CMap defineresource pop
end
end

%%EndResource
%%EOF
